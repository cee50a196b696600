/*
 * Tests GameDBManager against a GameQuestion table seeded with two categories. It picks a random
 * unanswered question, saves the user's answer with MarkQuestionAsAnswered, and checks that a
 * category with no unanswered question left is emptied while the other category stays playable.
 */
using System.Threading.Tasks;
using NorlaTia.DAL;
using NorlaTia.Models;
using Xunit;

namespace NorlaTia.Tests
{
    public class GameDBManagerTests
    {
        [Fact]
        public async Task AnsweringTheLastQuestionEmptiesItsCategoryOnly()
        {
            var connection = TestDatabase.New();
            await connection.CreateTableAsync<GameQuestion>();
            // Question 1 is already answered, so category 7 has exactly one question left to play.
            // Category 8 has its own question.
            await connection.InsertAllAsync(new[]
            {
                new GameQuestion { gc_id = 1, gcc_id = 7, gc_type = "MCQ", gc_answer = "a", isAnswered = true },
                new GameQuestion { gc_id = 2, gcc_id = 7, gc_type = "TF", gc_answer = "t" },
                new GameQuestion { gc_id = 3, gcc_id = 8, gc_type = "TF", gc_answer = "f" },
            });
            var manager = new GameDBManager();

            var question = await manager.GetRandomQuestionOfSelectedCategory(connection, 7);
            // Only unanswered questions are picked, so the random choice can only be question 2.
            Assert.Equal(2, question.gc_id);

            question.isAnswered = true;
            question.user_answer = "t";
            // The returned value is the number of rows updated, and user_answer is saved along
            // with the flag.
            Assert.Equal(1, await manager.MarkQuestionAsAnswered(connection, question));
            Assert.Equal("t", (await connection.GetAsync<GameQuestion>(2)).user_answer);

            // With nothing unanswered in category 7, the call returns null and deletes all of that
            // category's rows. Category 8's question is still returned.
            Assert.Null(await manager.GetRandomQuestionOfSelectedCategory(connection, 7));
            Assert.Equal(0, await connection.Table<GameQuestion>().Where(q => q.gcc_id == 7).CountAsync());
            Assert.Equal(3, (await manager.GetRandomQuestionOfSelectedCategory(connection, 8)).gc_id);
        }
    }
}

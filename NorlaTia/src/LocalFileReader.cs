/*
 * Loads text data embedded as resources in the assembly and, apart from the plain line reader,
 * parses it as CSV and writes the rows into SQLite through the connection the caller passes in.
 * The rules and video loaders skip a header row and map columns by position into RulesInfo and
 * VideoInfo. The five card loaders read headerless two-column files into Card objects that differ
 * only in CardType. Only the video loader returns a Task the caller can await; the others return
 * once their insert has started.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;
using CsvHelper;
using SQLite;
using NorlaTia.Models;

namespace NorlaTia
{
	public class LocalFileReader
	{
		/// <summary>
		/// fileName must be the full manifest resource name, the default namespace plus folder
		/// path, as in "NorlaTia.ResourceFiles.VideoText_3.txt".
		/// </summary>
		public static List<string> ReadLocalFile(string fileName)
		{
			var assembly = typeof(LocalFileReader).GetTypeInfo().Assembly;
			// GetManifestResourceStream yields null for a name that isn't embedded, and the
			// StreamReader constructor then throws ArgumentNullException.
			Stream stream = assembly.GetManifestResourceStream(fileName);
			List<string> Content_List = new List<string>();
			using (var reader = new StreamReader(stream))
			{
				// Peek returns -1 once the stream is exhausted, so every line is read, including a
				// last line with no newline; an empty resource gives an empty list.
				while (reader.Peek() >= 0)
				{
					Content_List.Add(reader.ReadLine());
				}
			}
			return Content_List;
		}

		public static void SaveMainRulesInDB(SQLiteAsyncConnection connection)
        {
			var assembly = typeof(LocalFileReader).GetTypeInfo().Assembly;
			Stream stream = assembly.GetManifestResourceStream("NorlaTia.ResourceFiles.CardRulesText_3.txt");
			List<RulesInfo> rulesList = new List<RulesInfo>();
			using (CsvReader csv = new CsvReader(new StreamReader(stream)))
			{
				// Read must come before ReadHeader so that the first record is loaded as the
				// header; the loop's Read calls then return only data rows.
				csv.Configuration.HasHeaderRecord = true;
				csv.Read();
				csv.ReadHeader();
				while (csv.Read())
				{
					RulesInfo info = new RulesInfo();
					// Columns are taken by index, not by header name, so the resource's column
					// order must match this mapping exactly.
					info.Date = csv.GetField<string>(0);
					// The only non-string column; text that can't be converted to an int makes
					// GetField throw.
					info.CardID = csv.GetField<int>(1);
					info.Factor = csv.GetField<string>(2);
					info.Color = csv.GetField<string>(3);
					info.MorningScreen1 = csv.GetField<string>(4);
					info.MorningScreen2 = csv.GetField<string>(5);
					info.ChallengeScreen1 = csv.GetField<string>(6);
					info.ChallengeScreen2 = csv.GetField<string>(7);
					info.LessonScreen1 = csv.GetField<string>(8);
					info.LessonScreen2 = csv.GetField<string>(9);
					info.BigIdea1 = csv.GetField<string>(10);
					info.BigIdea2 = csv.GetField<string>(11);
					info.InputTextScreen1 = csv.GetField<string>(12);
					info.InputTextScreen2 = csv.GetField<string>(13);
					info.AskYourselfScreen1 = csv.GetField<string>(14);
					info.AskYourselfScreen2 = csv.GetField<string>(15);
					info.WarmupScreen1 = csv.GetField<string>(16);
					info.IdeaScreen2 = csv.GetField<string>(17);
					info.WrapupBigPointScreen1 = csv.GetField<string>(18);
					info.WrapupBigPointScreen2 = csv.GetField<string>(19);
					info.YesNoScreen1 = csv.GetField<string>(20);
					info.YesNoScreen2 = csv.GetField<string>(21);
					info.Choice1Screen1 = csv.GetField<string>(22);
					info.Choice1Screen2 = csv.GetField<string>(23);
					info.Choice2Screen1 = csv.GetField<string>(24);
					info.Choice2Screen2 = csv.GetField<string>(25);
					info.Choice3Screen1 = csv.GetField<string>(26);
					info.Choice3Screen2 = csv.GetField<string>(27);
					info.OKScreen1 = csv.GetField<string>(28);
					info.OKScreen2 = csv.GetField<string>(29);
					info.QuoteScreen1 = csv.GetField<string>(30);
					info.QuoteScreen2 = csv.GetField<string>(31);
					info.DayEndScreen1 = csv.GetField<string>(32);
					info.DayEndScreen2 = csv.GetField<string>(33);
					rulesList.Add(info);
				}
			}
			// The insert task is not awaited, so the method can return while rows are still being
			// written, and it gives the caller no task through which to observe a failure.
			connection.InsertAllAsync(rulesList);

			connection.ExecuteScalarAsync<int>("select count(*) from RulesInfo").ContinueWith((t) =>
			{
			});
		}

		/// <summary>
		/// Uses the same header handling and positional mapping as the rules loader, turning six
		/// columns per row into one VideoInfo.
		/// </summary>
		public static async Task SaveVideosDetailsInDB(SQLiteAsyncConnection connection)
		{
			var assembly = typeof(LocalFileReader).GetTypeInfo().Assembly;
			Stream stream = assembly.GetManifestResourceStream("NorlaTia.ResourceFiles.VideoText_3.txt");
			List<VideoInfo> videosList = new List<VideoInfo>();
			using (CsvReader csv = new CsvReader(new StreamReader(stream)))
			{
				csv.Configuration.HasHeaderRecord = true;
				csv.Read();
				csv.ReadHeader();
				while (csv.Read())
				{
					VideoInfo info = new VideoInfo();
					info.CategoryCode = csv.GetField<string>(0);
					info.TypeCode = csv.GetField<string>(1);
					info.Name = csv.GetField<string>(2);
					info.Factor = csv.GetField<string>(3);
					info.URL = csv.GetField<string>(4);
					info.YoutubeCode = csv.GetField<string>(5);

					videosList.Add(info);
				}
			}
			// Awaited, so a caller that awaits this method finds the video rows written, or gets the
			// insert's error.
			await connection.InsertAllAsync(videosList);

			connection.ExecuteScalarAsync<int>("select count(*) from VideoInfo").ContinueWith((t) =>
			{
			});
		}

		/// <summary>
		/// Every line of the resource becomes one Card, the first line included because
		/// HasHeaderRecord is false. Column 0 is the first screen's text, column 1 the second's,
		/// and later columns are ignored; a three-line file gives three cards.
		/// </summary>
		public static void SaveMorningCardsInDB(SQLiteAsyncConnection connection)
        {
			var assembly = typeof(LocalFileReader).GetTypeInfo().Assembly;
			Stream stream = assembly.GetManifestResourceStream("NorlaTia.ResourceFiles.MorningGlowText.txt");
			List<Card> cardList = new List<Card>();
			using (CsvReader csv = new CsvReader(new StreamReader(stream)))
			{
				csv.Configuration.HasHeaderRecord = false;
				while (csv.Read())
				{
					Card card = new Card();
					card.Screen1Text = csv.GetField<string>(0);
					card.Screen2Text = csv.GetField<string>(1);
					// New cards start unselected; the type set next is all that tells the five
					// card loaders' rows apart.
					card.IsAlreadySelected = false;
					card.CardType = EnumCardType.MorningGlow;
					cardList.Add(card);
				}
			}
			// As in the rules loader, this insert is started and not awaited.
			connection.InsertAllAsync(cardList);
		}

		/// <summary>
		/// Same as the morning loader, with its own resource and the OK card type.
		/// </summary>
		public static void SaveOKCardsInDB(SQLiteAsyncConnection connection)
		{
			var assembly = typeof(LocalFileReader).GetTypeInfo().Assembly;
			Stream stream = assembly.GetManifestResourceStream("NorlaTia.ResourceFiles.OKText.txt");
			List<Card> cardList = new List<Card>();
			using (CsvReader csv = new CsvReader(new StreamReader(stream)))
			{
				csv.Configuration.HasHeaderRecord = false;
				while (csv.Read())
				{
					Card card = new Card();
					card.Screen1Text = csv.GetField<string>(0);
					card.Screen2Text = csv.GetField<string>(1);
					card.IsAlreadySelected = false;
					card.CardType = EnumCardType.OK;
					cardList.Add(card);
				}
			}
			connection.InsertAllAsync(cardList);
		}

		/// <summary>
		/// Same as the morning loader, with its own resource and the YesNo type.
		/// </summary>
		public static void SaveYesNoCardsInDB(SQLiteAsyncConnection connection)
		{
			var assembly = typeof(LocalFileReader).GetTypeInfo().Assembly;
			Stream stream = assembly.GetManifestResourceStream("NorlaTia.ResourceFiles.YesNoText.txt");
			List<Card> cardList = new List<Card>();
			using (CsvReader csv = new CsvReader(new StreamReader(stream)))
			{
				csv.Configuration.HasHeaderRecord = false;
				while (csv.Read())
				{
					Card card = new Card();
					card.Screen1Text = csv.GetField<string>(0);
					card.Screen2Text = csv.GetField<string>(1);
					card.IsAlreadySelected = false;
					card.CardType = EnumCardType.YesNo;
					cardList.Add(card);
				}
			}
			connection.InsertAllAsync(cardList);
		}

		/// <summary>
		/// Same as the morning loader, with its own resource and the TextInput type.
		/// </summary>
		public static void SaveInputTextCardsInDB(SQLiteAsyncConnection connection)
		{
			var assembly = typeof(LocalFileReader).GetTypeInfo().Assembly;
			Stream stream = assembly.GetManifestResourceStream("NorlaTia.ResourceFiles.InputText.txt");
			List<Card> cardList = new List<Card>();
			using (CsvReader csv = new CsvReader(new StreamReader(stream)))
			{
				csv.Configuration.HasHeaderRecord = false;
				while (csv.Read())
				{
					Card card = new Card();
					card.Screen1Text = csv.GetField<string>(0);
					card.Screen2Text = csv.GetField<string>(1);
					card.IsAlreadySelected = false;
					card.CardType = EnumCardType.TextInput;
					cardList.Add(card);
				}
			}
			connection.InsertAllAsync(cardList);
		}

		/// <summary>
		/// Same as the morning loader, with its own resource and the DayEnd type.
		/// </summary>
		public static void SaveDayEndCardsInDB(SQLiteAsyncConnection connection)
		{
			var assembly = typeof(LocalFileReader).GetTypeInfo().Assembly;
			Stream stream = assembly.GetManifestResourceStream("NorlaTia.ResourceFiles.EndofDayText.txt");
			List<Card> cardList = new List<Card>();
			using (CsvReader csv = new CsvReader(new StreamReader(stream)))
			{
				csv.Configuration.HasHeaderRecord = false;
				while (csv.Read())
				{
					Card card = new Card();
					card.Screen1Text = csv.GetField<string>(0);
					card.Screen2Text = csv.GetField<string>(1);
					card.IsAlreadySelected = false;
					card.CardType = EnumCardType.DayEnd;
					cardList.Add(card);
				}
			}
			connection.InsertAllAsync(cardList);
		}
	}
}

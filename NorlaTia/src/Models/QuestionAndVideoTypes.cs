/*
 * Defines the question kinds MCQ and TF, whose names GameQuestion compares with gc_type, and
 * numbered video kinds.
 */
namespace NorlaTia.Models
{
    public enum QuestionType
    {
        MCQ = 1,
        TF = 2
	}

    public enum VideoType
    {
        Glow = 1,
        Gratitude = 2,
        Factor = 3,
        Minute = 4,
        Abundance = 5,
        Wellness = 6,
        Relax=7
    }
}

/*
 * GetRandomNo excludes max, so GetRandomNo(1, 7) gives 1 to 6.
 */
namespace NorlaTia.Utils
{
    public class GeneralUtils
	{

        public static int GetRandomNo(int min, int max)
        {
            return new System.Random().Next(min, max);
        }
	}
}

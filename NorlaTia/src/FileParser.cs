/*
 * Declares an empty class with only a parameterless constructor and no behavior.
 */
namespace NorlaTia
{
    public class FileParser
    {
        public FileParser()
        {
        }

    }
}

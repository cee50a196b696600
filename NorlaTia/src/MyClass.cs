/*
 * Declares an empty class whose constructor does nothing; it holds no state.
 */
namespace NorlaTia
{
    public class MyClass
    {
        public MyClass()
        {
        }
    }
}

/*
 * Declares the log severity levels, from None (0) to Trace (8). The private constructor means only
 * Logger itself can create an instance.
 */
namespace kdrive
{
    public class Logger
    {
        //
        // describe the level
        //
        public enum Level
        {
            None = 0,
            Fatal,
            Critical,
            Error,
            Warning,
            Notice,
            Information,
            Debug,
            Trace
        }


        private Logger()
        {
        }
    }

}

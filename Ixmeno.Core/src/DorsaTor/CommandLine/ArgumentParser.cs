/*
 * Declares a parser whose constructor takes command-line arguments but keeps none of them.
 */
namespace DorsaTor.CommandLine
{
    public class ArgumentParser
    {
        public ArgumentParser(string[] args)
        {
        }

    }
}

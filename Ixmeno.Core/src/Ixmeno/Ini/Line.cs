/*
 * Holds one raw INI line as text. Subclasses parse and rewrite the protected contents field in
 * place.
 */
namespace Ixmeno.Ini
{
    public class Line
    {
        protected string contents;

        public Line(string contents)
        {
            this.contents = contents;
        }

        public override string ToString()
        {
            return contents;
        }

        public string Contents
        {
            get { return contents; }
            set { contents = value; }
        }
    }
}

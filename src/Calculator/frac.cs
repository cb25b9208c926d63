/*
 * Bundles three public strings, num, den and hline, with no behaviour.
 */
namespace Calculator
{
    internal class frac
    {
        public string num = "";
        public string den = "";
        public string hline = "";
    };
}

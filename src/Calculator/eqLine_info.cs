/*
 * Groups two string lists that start empty; each instance gets its own lists.
 */
using System.Collections.Generic;

namespace Calculator
{
    public class eqLine_info
    {
        public List<string> term_name = new List<string> { };
        public List<string> overlap_term_name = new List<string> { };
    }
}

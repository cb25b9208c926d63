/*
 * Turns matrices and vectors of expression strings into MATLAB, TeX, Mathematica and tab-separated
 * text, optionally renaming element symbols on the way. The pre_ methods build static lookup
 * tables from lists of L, R, C and E names and set a shared flag. Until one of them has run,
 * Tex_Optimize_string and Mathematica_Optimize_string return their input unchanged. The
 * Mathematica table is derived from the TeX table, and the MATLAB path reuses the Mathematica one,
 * so one table state feeds all three formats.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Calculator
{
    static class Utility
    {
        /// <summary>
        /// Matlab語法に最適化して表示する前に実行する関数です。
        /// 実質、Tex表示のための処理を行った後のMathematica最適化を行っています。
        /// </summary>
        public static void pre_Matlab_Optimize_string(List<string> L, List<string> R, List<string> C, List<string> E)
        {
            // MATLAB output uses the same renamed symbols as Mathematica, so it only needs the
            // Mathematica table.
            pre_Mathematica_Optimize_string(L, R, C, E);
        }

        /// <summary>
        /// Rows are joined by ';' and entries by spaces, so [[a,b],[c,d]] gives "[a b;c d]". The
        /// removal after each row drops that row's trailing space, and the final removal drops the
        /// last ';'.
        /// </summary>
        public static string Matrix_MatlabForm(List<List<string>> matrix, bool optimize = true)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("[");
            foreach (var item in matrix)
            {
                foreach (var str in item)
                {
                    if (optimize) sb.Append(Mathematica_Optimize_string(str) + " ");
                    else sb.Append(str + " ");
                }
                sb.Remove(sb.Length - 1, 1);
                sb.Append(";");
            }
            sb.Remove(sb.Length - 1, 1);
            sb.Append("]");
            return sb.ToString();
        }
        /// <summary>
        /// A flat list becomes a single row, so [a,b] gives "[a b]".
        /// </summary>
        public static string Matrix_MatlabForm(List<string> matrix)
        {
            return Matrix_MatlabForm(new List<List<string>> { matrix });
        }

        /// <summary>
        /// Emits one assignment stub with an empty right-hand side per name, so [x,y] gives "x = ;
        /// y = ; ".
        /// </summary>
        public static string Parameter_MatlabForm(List<string> vec, bool optimize = true)
        {
            StringBuilder sb = new StringBuilder();

            foreach (var str in vec)
            {
                if (optimize)
                    sb.AppendFormat("{0} = ; ", Mathematica_Optimize_string(str));
                else
                    sb.AppendFormat("{0} = ; ", str);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Writes a MATLAB comment line showing the vector as a transposed row. With name v and
        /// [a,b] it gives "% v = [a b ]^T".
        /// </summary>
        public static string DisplayVector_MatlabForm(List<string> vec, string str, bool optimize = true)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("% " + str + " = [");

            foreach (var _str in vec)
            {
                if (optimize)
                    sb.AppendFormat("{0} ", Mathematica_Optimize_string(_str));
                else
                    sb.AppendFormat("{0} ", _str);
            }
            sb.Append("]^T");
            return sb.ToString();
        }

        /// <summary>
        /// Builds a bracketed TeX array whose column count comes from the first row. The matrix
        /// needs at least one row, and the other rows are expected to be as long as the first.
        /// </summary>
        public static string Matrix_TexForm(List<List<string>> matrix)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"\left[");
            sb.AppendLine(@"\begin{array}{" + make_char("c", matrix[0].Count) + "}");

            foreach (var item in matrix)
            {
                foreach(var  _str in item){
                    string str = _str;
                    // Multiplication signs are dropped before renaming, so products are typeset as
                    // juxtaposition.
                    str = str.Replace("*", "");
                    str = Tex_Optimize_string(str);
                    // A single slash becomes a fraction, so "a/b" gives \frac{a}{b}. With more
                    // than one slash the text is written as it is.
                    if (str.IndexOf("/") != -1) //fracversion
                    {
                        string[] str_part = str.Split(new string[]{"/"}, StringSplitOptions.RemoveEmptyEntries);
                        if (str_part.Count() > 2)
                        {//未対応分子・分母が複数の場合
                            sb.Append(str + " & ");
                        }
                        else
                        {
                            sb.Append(@"\frac{" + str_part[0] + "}{" + str_part[1] + "} & ");
                        }
                        
                    }
                    else
                    {
                        sb.Append(str + " & ");
                    }
                }
                // Removes the trailing "& " of the row. The later removal takes back the last
                // row's "\\" and its line break before the closing lines.
                sb.Remove(sb.Length - 2, 2);
                sb.AppendLine(@"\\");
            }
            sb.Remove(sb.Length - 2 - Environment.NewLine.Length, 2 + Environment.NewLine.Length);
            sb.AppendLine();
            sb.AppendLine(@"\end{array}");
            sb.AppendLine(@"\right]");
            return sb.ToString();
        }
        /// <summary>
        /// The single list is one row, and the appended ^T marks it as transposed, which gives a
        /// column vector.
        /// </summary>
        public static string Matrix_TexForm(List<string> matrix)
        {
            return Matrix_TexForm(new List<List<string>> { matrix }) + "^T";
        }

        /// <summary>
        /// Set by pre_Tex_Optimize_string. While it is false, both optimize methods pass text
        /// through untouched.
        /// </summary>
        static bool transform_table = false;
        /// <summary>
        /// Key-to-TeX replacements, used by Tex_Optimize_string and as the source for
        /// Mathematica_table.
        /// </summary>
        static List<_trans_table> t_table = new List<_trans_table>();

        public static void pre_Tex_Optimize_string(List<string> L, List<string> R, List<string> C, List<string> E)
        {
            // Each call rebuilds the table from scratch.
            t_table.Clear();

            MatchCollection Remove_Letters;

            foreach (var item in L)
            {
                // The pattern always matches, possibly with an empty result, so Remove_Letters[0]
                // exists and holds the trailing digits. "L12" becomes L_{12}, and a name with no
                // trailing digits becomes L_{}.
                Remove_Letters = Regex.Matches(item, @"\d*$");
                t_table.Add(new _trans_table(item, "L_{" + Remove_Letters[0].Value + "}"));
            }
            foreach (var item in C)
            {
                Remove_Letters = Regex.Matches(item, @"\d*$");
                t_table.Add(new _trans_table(item, "C_{" + Remove_Letters[0].Value + "}"));
            }
            foreach (var item in R)
            {
                Remove_Letters = Regex.Matches(item, @"\d*$");
                t_table.Add(new _trans_table(item, "R_{" + Remove_Letters[0].Value + "}"));
            }
            foreach (var item in E)
            {
                Remove_Letters = Regex.Matches(item, @"\d*$");
                //Mutual reactanceの起電力部分も考慮する
                if (L.Count == 0)
                {
                    // With no L names, E entries take the plain L_{n} form; otherwise they become
                    // L_{Tn}, so they stay distinct from the L entries.
                    t_table.Add(new _trans_table(item, "L_{" + Remove_Letters[0].Value + "}"));
                }
                else
                {
                    t_table.Add(new _trans_table(item, "L_{T" + Remove_Letters[0].Value + "}"));
                }

            }

            // Adds a mutual term for every ordered pair of distinct E indices, counted from 1. Two
            // E names give M12 and M21, mapped to M_{12} and M_{21}.
            for (int i = 0; i < E.Count; i++)
            {
                for (int k = 0; k < E.Count; k++)
                {
                    if (i != k)
                    {
                        t_table.Add(new _trans_table("M" + (i + 1).ToString() + (k + 1).ToString(), "M_{" + (i + 1).ToString() + (k + 1).ToString() + "}"));
                    }
                }
            }
            // Longer keys go first, so "L12" is replaced before "L1" can alter it.
            t_table.Sort((a, b) => b.key.Length - a.key.Length);
            transform_table = true;
        }

        public static string Tex_Optimize_string(string target)
        {
            if (!transform_table) return target;

            string ret = target;
            // Replacements run in table order on plain substrings, longest key first.
            for (int i = 0; i < t_table.Count; i++)
            {
                ret = ret.Replace(t_table[i].key, t_table[i].value);
            }
            return ret;
        }

        /// <summary>
        /// Only pre_Mathematica_Optimize_string refreshes this table; a later
        /// pre_Tex_Optimize_string call leaves it as it was.
        /// </summary>
        static List<_trans_table> Mathematica_table = new List<_trans_table>();
        /// <summary>
        /// Rebuilds the TeX table first, then keeps only entries whose key contains 'E', with
        /// braces and underscores removed: "E1" mapped to L_{T1} becomes LT1. Entries are taken in
        /// the TeX table's sorted order, so longer keys still go first.
        /// </summary>
        public static void pre_Mathematica_Optimize_string(List<string> L, List<string> R, List<string> C, List<string> E)
        {
            pre_Tex_Optimize_string(L, R, C, E);
            Mathematica_table.Clear();

            for (int i = 0; i < t_table.Count; i++)
            {
                if (t_table[i].key.IndexOf('E') != -1)
                {
                    Mathematica_table.Add(new _trans_table(t_table[i].key, t_table[i].value.Replace("{", "").Replace("_", "").Replace("}", "")));
                }
            }
        }

        /// <summary>
        /// Applies Mathematica_table by plain substring replacement, in table order.
        /// </summary>
        public static string Mathematica_Optimize_string(string target)
        {
            if (!transform_table) return target;

            string ret = target;
            for (int i = 0; i < Mathematica_table.Count; i++)
            {
                ret = ret.Replace(Mathematica_table[i].key, Mathematica_table[i].value);
            }
            return ret;
        }

        /// <summary>
        /// Repeats c count times, giving a TeX column spec such as "ccc" for three columns.
        /// </summary>
        private static string make_char(string c, int count)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                sb.Append(c);
            }
            return sb.ToString();
        }




        /// <summary>
        /// Nests braces row by row and separates entries with commas, so [[a,b],[c]] gives
        /// "{{a,b},{c}}". The removals drop the trailing comma of each row and of the outer list.
        /// </summary>
        public static string Mathematica_MatrixForm(List<List<string>> matrix, bool optimize = true)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{");
            foreach (var item in matrix)
            {
                sb.Append("{");
                foreach (var str in item)
                {
                    if (optimize) sb.Append(Mathematica_Optimize_string(str) + ",");
                    else sb.Append(str + ",");
                }
                sb.Remove(sb.Length - 1, 1);
                sb.Append("},");
            }
            sb.Remove(sb.Length - 1, 1);
            sb.Append("}");
            return sb.ToString();
        }
        public static string Mathematica_MatrixForm(List<string> matrix)
        {
            return Mathematica_MatrixForm(new List<List<string>> { matrix });
        }

        /// <summary>
        /// Wraps the matrix in MatrixForm with quoted row and column labels. Rows [r1] and columns
        /// [c1,c2] give TableHeadings -&gt; { {"r1"}, {"c1","c2"} }. Entries go through the
        /// Mathematica renaming, but labels do not, and the doubled braces in the format string are
        /// literal braces.
        /// </summary>
        public static string Mathematica_MatrixForm_Header(List<List<string>> matrix, List<string> RowSymbol, List<string> ColumnSymbol)
        {
            StringBuilder sb_Row = new StringBuilder();
            StringBuilder sb_Col = new StringBuilder();
            sb_Row.Append("{");
            foreach (var str in RowSymbol) {
                sb_Row.AppendFormat("\"{0}\",", str);
                
            }
            
            sb_Row.Remove(sb_Row.Length - 1, 1);
            sb_Row.Append("}");

            sb_Col.Append("{");
            foreach (var str in ColumnSymbol)
            {
                sb_Col.AppendFormat("\"{0}\",", str);
            }
            sb_Col.Remove(sb_Col.Length - 1, 1);
            sb_Col.Append("}"); 

            return string.Format("MatrixForm[{0}, TableHeadings -> {{ {1}, {2} }}]", Mathematica_MatrixForm(matrix), sb_Row.ToString(), sb_Col.ToString());
        }

        /// <summary>
        /// Produces tab-separated text: a header row of column labels after an empty first cell,
        /// then one line per matrix row led by its row label. RowSymbol needs at least one entry
        /// per matrix row, and entries are written without renaming.
        /// </summary>
        public static string ToExcel_fromMatrix(List<List<string>> mat, List<string> RowSymbol, List<string> ColumnSymbol)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("\t");
            for (int i = 0; i < ColumnSymbol.Count; i++)
            {
                sb.Append(ColumnSymbol[i] + "\t");
            }
            sb.AppendLine();

            for (int i = 0; i < mat.Count; i++)
            {
                sb.Append(RowSymbol[i] + "\t");
                for (int k = 0; k < mat[i].Count; k++)
                {
                    sb.Append(mat[i][k] + "\t");
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Uses the same header row but gives no row labels; entries are written without renaming.
        /// </summary>
        public static string ToExcel_fromMatrix(List<List<string>> mat, List<string> ColumnSymbol)
        {
            StringBuilder sb = new StringBuilder();

            sb.Append("\t");
            for (int i = 0; i < ColumnSymbol.Count; i++)
            {
                sb.Append(ColumnSymbol[i] + "\t");
            }
            sb.AppendLine();

            for (int i = 0; i < mat.Count; i++)
            {
                for (int k = 0; k < mat[i].Count; k++)
                {
                    sb.Append(mat[i][k] + "\t");
                }
                sb.AppendLine();
            }
            return sb.ToString();
        }

    }

    /// <summary>
    /// One replacement pair: key is the source text and value is what replaces it.
    /// </summary>
    class _trans_table
    {
        public string key, value;
        public _trans_table(string _key, string _value)
        {
            key = _key;
            value = _value;
        }
    }
}

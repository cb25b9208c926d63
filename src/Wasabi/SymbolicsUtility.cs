/*
 * Applies symbol-to-value substitutions to lists of MathNet.Symbolics expressions and to lists of
 * symbol/value pairs, forward or in reverse order, and prints them as text. It also builds a
 * coefficient matrix from equation strings. Each substitution returns a new list; only the ref
 * overload also writes back to its caller's variable.
 */
using System;
using System.Collections.Generic;
using System.Text;
using MathNet.Symbolics;
using System.Numerics;
using static MathNet.Symbolics.Expression;
using static MathNet.Symbolics.Operators;
using static System.Math;

namespace Wasabi
{
    class SymbolicsUtility
    {
        public SymbolicsUtility()
        {

        }
    }

    internal static class SU
    {
        /// <summary>
        /// Expands each equation and then replaces the symbol with the value; the result is not
        /// expanded again.
        /// </summary>
        public static List<Expression> ApplyEQs(List<Expression> eq, Expression symbol, Expression value)
        {
            MaximaCOM maximaRatsimp = new MaximaCOM();
            maximaRatsimp.in_tmpfile_Path = "C:\\App\\in1.txt";
            maximaRatsimp.out_tmpfile_Path = "C:\\App\\out1.txt";
            maximaRatsimp.Maxima_Path = "C:\\Program Files (x86)\\Maxima-5.34.1\\bin\\maxima.bat";
            maximaRatsimp.Init_maxima();

            List<Expression> ret = new List<Expression>();
            for (int i = 0; i < eq.Count; i++)
            {
                ret.Add(Structure.Substitute(symbol, value, Algebraic.Expand(eq[i])));
            }
            return ret;
        }
        /// <summary>
        /// Applies pairs from first to last, so a later pair also sees what earlier ones brought
        /// in. With x=y+1 then y=2, x becomes 3.
        /// </summary>
        public static List<Expression> ApplyEQs(List<Expression> eq, List<SymbolValue> sv)
        {
            List<Expression> ret = eq;
            for (int i = 0; i < sv.Count; i++)
            {
                ret = ApplyEQs( ret, sv[i]);
            }
            return ret;
        }
        /// <summary>
        /// Applies pairs from last to first. With x=y+1 then y=2, y is replaced before x brings it
        /// in, so x becomes y+1.
        /// </summary>
        public static List<Expression> ApplyEQsBack(List<Expression> eq, List<SymbolValue> sv)
        {
            List<Expression> ret = eq;
            for (int i = sv.Count - 1; i >= 0; i--)
            {
                ret = ApplyEQs(ret, sv[i]);
            }
            return ret;
        }
        public static List<Expression> ApplyEQs(List<Expression> eq, SymbolValue sv)
        {
            return ApplyEQs(eq, sv.Symbol, sv.Value);
        }

        /// <summary>
        /// Substitutes into both the symbol and the value of every pair and expands each result.
        /// </summary>
        public static List<SymbolValue> ApplyEQs(List<SymbolValue> eq, SymbolValue sv)
        {
            List<SymbolValue> ret = new List<SymbolValue>();
            foreach (SymbolValue item in eq)
            {
                ret.Add(
                    new SymbolValue(Algebraic.Expand(Structure.Substitute(sv.Symbol, sv.Value, item.Symbol)), Algebraic.Expand(Structure.Substitute(sv.Symbol, sv.Value, item.Value)))
                    );
            }
            return ret;
        }
        /// <summary>
        /// Chains the pairs forward like the expression version, stores the final list in the
        /// caller's variable and also returns it.
        /// </summary>
        public static List<SymbolValue> ApplyEQs(ref List<SymbolValue> eq, List<SymbolValue> sv)
        {
            for (int i = 0; i < sv.Count; i++)
            {
                eq = ApplyEQs(eq, sv[i]);
            }
            return eq;
        }
        public static List<SymbolValue> ApplyEQsBack(List<SymbolValue> eq, List<SymbolValue> sv)
        {
            List<SymbolValue> ret = eq;
            for (int i = sv.Count - 1; i >= 0; i--)
            {
                ret = ApplyEQs(ret, sv[i]);
            }
            return ret;
        }
        /// <summary>
        /// Only the first to pairs are substituted and expanded, and the rest are copied over as
        /// they are. to must lie between 0 and eq.Count.
        /// </summary>
        public static List<SymbolValue> ApplyEQsRangeTo(List<SymbolValue> eq, SymbolValue sv, int to)
        {
            List<SymbolValue> ret = new List<SymbolValue>();
            for (int i = 0; i < to; i++)
            {
                ret.Add(
                    new SymbolValue(Algebraic.Expand(Structure.Substitute(sv.Symbol, sv.Value, eq[i].Symbol)), Algebraic.Expand(Structure.Substitute(sv.Symbol, sv.Value, eq[i].Value)))
                    );
            }

            for (int i = to; i < eq.Count; i++)
            {
                ret.Add(eq[i]);
            }

            return ret;
        }
        public static List<Expression> ExpandAll(List<Expression> eq)
        {
            List<Expression> ret = new List<Expression>();
            foreach (var item in eq)
            {
                ret.Add(Algebraic.Expand(item));
            }
            return ret;
        }

        public static string ViewEq(List<Expression> eq)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < eq.Count; i++)
            {
                sb.AppendLine(Infix.Print(eq[i]));
            }
            return sb.ToString();
        }
        public static string ViewEq(Expression eq)
        {
            return Infix.Print(eq);
        }
        /// <summary>
        /// left_eq supplies the left side of each equation, so it needs at least eq.Count entries.
        /// Each line is followed by a blank line.
        /// </summary>
        public static string ViewEq(List<string> left_eq, List<Expression> eq)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < eq.Count; i++)
            {
                sb.AppendLine(left_eq[i] + " == " + Infix.Print(eq[i]));
                sb.AppendLine();
            }
            return sb.ToString();
        }
        /// <summary>
        /// Prints each pair as Symbol == Value, with a blank line after it.
        /// </summary>
        public static string ViewEq(List<SymbolValue> sv)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < sv.Count; i++)
            {
                sb.AppendLine(Infix.Print(sv[i].Symbol) + " == " + Infix.Print(sv[i].Value));
                sb.AppendLine();
            }
            return sb.ToString();
        }

        public static string ViewEq(List<string> sv)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < sv.Count; i++)
            {
                sb.AppendLine(sv[i]);
                sb.AppendLine();
            }
            return sb.ToString();
        }



        public static string ViewEq(List<string> left_eq, List<string> eq)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < eq.Count; i++)
            {
                sb.AppendLine(left_eq[i] + " == " + eq[i]);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Builds one row per equation and one column per symbol, each entry the printed
        /// first-power coefficient of that symbol. Underscores are removed from both equations and
        /// symbols so the names match, and a trailing " = 0" is dropped. "a_1*x + 2*y = 0" with [x,
        /// y] gives [a1, 2].
        /// </summary>
        public static List<List<string>> coefMatrix(List<string> eqlist, List<string> symbol_list)
        {
            List<List<string>> mat = new List<List<string>>();
            foreach (var item in eqlist)
            {
                List<string> vec = new List<string>();
                Expression exp = Infix.ParseOrUndefined(item.Replace("_", "").Replace(" = 0", ""));
                for (int i = 0; i < symbol_list.Count; i++)
                {
                    vec.Add(
                        Infix.Print(
                    Polynomial.Coefficient((Expression)symbol_list[i].Replace("_", ""), 1, exp)));
                }
                mat.Add(vec);
            }
            return mat;
        }
    }

    /// <summary>
    /// A pair read as Symbol == Value, used both as a substitution rule and as a printed equation.
    /// </summary>
    public class SymbolValue
    {
        public Expression Symbol;
        public Expression Value;

        public SymbolValue(Expression _Symbol, Expression _Value)
        {
            Symbol = _Symbol;
            Value = _Value;
        }
    }

}

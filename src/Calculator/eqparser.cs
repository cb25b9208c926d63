/*
 * Turns a pair of symbolic expressions into an equation held as lists of signed,
 * coefficient-scaled terms, and prints such equations back as text. Parse reads the first-power
 * coefficient of every mapped symbol on each side through MathNet.Symbolics and stores one term
 * per non-zero coefficient. term and eqLine compare by value, and eqLine compares term by term in
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MathNet.Symbolics;
using System.Numerics;
using static MathNet.Symbolics.Expression;
using static MathNet.Symbolics.Operators;
using static System.Math;


namespace Calculator
{
    /// <summary>
    /// 複数の単項式で構成された係数情報を保持する要素
    /// </summary>
    [Serializable()]
    public class term
    {
        /// <summary>
        /// Key of the symbol this coefficient multiplies; "0" marks a side that is zero.
        /// </summary>
        public string element;
        /// <summary>
        /// Holds +1 or -1; the leading minus of the coefficient text is moved here and removed from
        /// scalar.
        /// </summary>
        public int sign = 1;
        /// <summary>
        /// Coefficient text without its sign; a value of "1" is left out when printed.
        /// </summary>
        public string scalar = "1"; 

        public term(string _element, int _sign, string _scalar)
        {
            element = _element;
            sign = _sign;
            scalar = _scalar;
        }

        /// <summary>
        /// Compares all three fields. Both operands are dereferenced, so neither may be null.
        /// </summary>
        public static bool operator ==(term a, term b)
        {
            return (a.element == b.element && a.scalar == b.scalar && a.sign == b.sign);
        }
        public static bool operator !=(term a, term b)
        {
            return !(a == b);
        }

        public override bool Equals(Object obj)
        {
            term t_obj = obj as term;

            if ((object)t_obj == null) return false;
            else
                return (this.element == t_obj.element && this.sign == t_obj.sign && this.scalar == t_obj.scalar);
        }

        /// <summary>
        /// Every term returns the same constant, so equal terms always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }
    /// <summary>
    /// 係数で表現された等式を表す要素
    /// </summary>
    
    [Serializable()]
    public class eqLine
    {
        //ならべ換え移項の繰り返しで等式を表現する
        public List<term> right;
        public List<term> left;

        public eqLine()
        {
            right = new List<term>();
            left = new List<term>();
        }
        public eqLine(term _left, term _right)
        {
            right = new List<term>();
            left = new List<term>();
            right.Add(_right);
            left.Add(_left);
        }
        public eqLine(term _left, List<term> _right)
        {
            right = new List<term>();
            left = new List<term>();
            right.AddRange(_right);
            left.Add(_left);
        }
        public void clear()
        {
            right.Clear();
            left.Clear();
        }

        /// <summary>
        /// メインアルゴリズム。
        /// 素性式から、左辺・右辺を係数化する。
        /// eqlineクラスを生成するための処理にあたる。
        /// </summary>
        /// <param name="str_l">左辺の数式</param>
        /// <param name="str_r">右辺の数式</param>
        /// <param name="Std_FSharp">数式内のシンボルとパラメータの対応表</param>
        /// <returns>係数化された等式を出力</returns>
        public static eqLine Parse(Expression str_l, Expression str_r, Dictionary<string, string> Std_FSharp)
        {
            eqLine ret_eql = new eqLine();

            // Each dictionary entry pairs a term key with the text of a symbol, and the
            // coefficient of that symbol to the first power is read from each expanded side. A
            // left side of 3*x - 2*y with entries a to x and b to y gives terms (a,+1,"3") and
            // (b,-1,"2"). Terms follow the dictionary's enumeration order.
            foreach (var item in Std_FSharp)
            {
                Expression l = Polynomial.Coefficient(Infix.ParseOrUndefined(item.Value), 1, Algebraic.Expand(str_l));
                Expression r = Polynomial.Coefficient(Infix.ParseOrUndefined(item.Value), 1, Algebraic.Expand(str_r));

                // A coefficient of 0 or Undefined means the symbol is absent or could not be read,
                // so no term is added.
                if (Infix.Print(l) != "0" && Infix.Print(l) != "Undefined")
                {
                    string print_str = Infix.Print(l);
                    int sign = (print_str[0] == '-') ? -1 : 1;
                    ret_eql.left.Add(new term(item.Key, sign, print_str.Substring((sign == -1) ? 1 : 0)));    //左辺追加
                }

                if (Infix.Print(r) != "0" && Infix.Print(r) != "Undefined")
                {
                    string print_str = Infix.Print(r);
                    int sign = (print_str[0] == '-') ? -1 : 1;
                    ret_eql.right.Add(new term(item.Key, sign, print_str.Substring((sign == -1) ? 1 : 0)));   //右辺追加
                }
            }
            // A side that simplifies to 0 gets a placeholder term "0" so it is not left empty.
            // This is checked after the loop and adds to any terms already found.
            if (Infix.Print(Trigonometric.Simplify(str_l)) == "0")
            {
                ret_eql.left.Add(new term("0", 1, "1"));
            }
            if (Infix.Print(Trigonometric.Simplify(str_r)) == "0")
            {
                ret_eql.right.Add(new term("0", 1, "1"));
            }
            return ret_eql;
        }

        /// <summary>
        /// Writes each term as its sign, then (scalar)* unless scalar is "1", then the key and the
        /// space text. [(x,+1,"1"),(y,-1,"2")] gives "x-(2)*y" once the leading '+' is dropped, and
        /// an empty list gives an empty string.
        /// </summary>
        public static string ToString(List<term> t, string space = "")
        {
            StringBuilder sb = new StringBuilder();
            foreach (var item in t)
            {
                sb.Append(sign_into_str(item.sign) + ((item.scalar == "1") ? "" : "(" + item.scalar + ")*") + item.element + space);
            }
            string ret = sb.ToString();
            if (ret.Count() > 1 && ret[0] == '+')
            {
                return ret.Remove(0, 1);
            }
            else
            {
                return ret;
            }
        }
        public static string ToString(term single_term, string space = "")
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(sign_into_str(single_term.sign) + ((single_term.scalar == "1") ? "" : "(" + single_term.scalar + ")*") + single_term.element + space);
            string ret = sb.ToString();
            if (ret.Count() > 1 && ret[0] == '+')
            {
                return ret.Remove(0, 1);
            }
            else
            {
                return ret;
            }
        }


        /// <summary>
        /// 整数を記号に変更する
        /// </summary>
        /// <param name="i">-1(負の1階：「-」記号に対応),1(正の1階：記号に対応)</param>
        private static string sign_into_str(int i)
        {
            // Zero or any negative value prints as minus, so only positive signs print '+'.
            return ((i <= 0) ? "-" : "+");
        }

        /// <summary>
        /// Joins both sides around '='. The left side keeps its trailing space text, which then
        /// sits before '=', while the right side loses its trailing one. With space " ", x and y
        /// print as "x = y".
        /// </summary>
        public string ToString(string space = "")
        {
            string left = ToString(this.left, space);
            string right = ToString(this.right, space);

            if (left.Count() != 0 && left[0] == '+')
                left = left.Remove(0, 1);
            if (right.Count() != 0 && right[0] == '+')
                right = right.Remove(0, 1);
            if (right.Count() != 0 && right.Substring(right.Count() - space.Count()) == space)
                right = right.Remove(right.Count() - space.Count(), space.Count());

            return left + "=" + space + right;
        }

        /// <summary>
        /// Equal only when both sides have the same length and matching terms at each position; the
        /// same terms in another order compare unequal.
        /// </summary>
        public static bool operator ==(eqLine a, eqLine b)
        {
            if (a.left.Count != b.left.Count || a.right.Count != b.right.Count)
            {//要素のカウント
                return false;
            }
            for (int i = 0; i < a.left.Count; i++)
            {
                if (a.left[i] != b.left[i]) return false;
            }
            for (int i = 0; i < a.right.Count; i++)
            {
                if (a.right[i] != b.right[i]) return false;
            }
            return true;
        }

        public static bool operator !=(eqLine a, eqLine b)
        {
            return !(a == b);
        }
        public override bool Equals(Object obj)
        {
            eqLine t_obj = obj as eqLine;
            if ((object)t_obj == null)
                return false;

            // Compares term by term, as operator == does.
            return this == t_obj;
        }
        public override int GetHashCode()
        {
            return 0;
        }
    }


}

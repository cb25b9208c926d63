// Stands in for MathNet.Symbolics, which NuGet does not serve. It holds only the members that
// Wasabi calls: exact symbolic algebra over rational numbers, symbols, sums, products and integer
// powers, kept in one canonical form so that equal expressions compare and print alike.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;

namespace MathNet.Symbolics
{
    public sealed class Expression
    {
        internal enum K { Undefined, Number, Symbol, Sum, Product, Power }

        internal readonly K Kind;
        internal readonly BigInteger Num, Den;
        internal readonly string Name;
        internal readonly Expression[] Args = new Expression[0];
        internal readonly int Exp;
        internal readonly string Key;

        Expression(K kind, BigInteger num, BigInteger den, string name, Expression[] args, int exp)
        {
            Kind = kind; Num = num; Den = den; Name = name; Exp = exp;
            if (args != null) Args = args;
            switch (kind)
            {
                case K.Undefined: Key = "?"; break;
                case K.Number: Key = "#" + num + "/" + den; break;
                case K.Symbol: Key = name; break;
                case K.Power: Key = "^(" + Args[0].Key + "," + exp + ")"; break;
                default: Key = (kind == K.Sum ? "+(" : "*(") + string.Join(",", Args.Select(a => a.Key)) + ")"; break;
            }
        }

        /// <summary>
        /// The text names one symbol, so (Expression)"a1" is the symbol a1.
        /// </summary>
        public static implicit operator Expression(string name)
        {
            return Sym(name);
        }

        internal static readonly Expression Undefined = new Expression(K.Undefined, 0, 1, null, null, 0);
        internal static Expression Sym(string name) { return new Expression(K.Symbol, 0, 1, name, null, 0); }
        internal static Expression Int(BigInteger n) { return Rat(n, 1); }

        internal static Expression Rat(BigInteger num, BigInteger den)
        {
            if (den.IsZero) return Undefined;
            if (den.Sign < 0) { num = -num; den = -den; }
            var g = BigInteger.GreatestCommonDivisor(num, den);
            if (!g.IsZero && !g.IsOne) { num /= g; den /= g; }
            return new Expression(K.Number, num, den, null, null, 0);
        }

        internal bool IsNumber(int n) { return Kind == K.Number && Den.IsOne && Num == n; }
        internal bool Is(Expression other) { return Key == other.Key; }

        /// <summary>
        /// Splits a term into its number coefficient and the rest: -2*x*y gives -2 and x*y.
        /// </summary>
        internal void Split(out Expression coef, out Expression rest)
        {
            if (Kind == K.Number) { coef = this; rest = Int(1); return; }
            if (Kind == K.Product && Args[0].Kind == K.Number)
            {
                coef = Args[0];
                rest = Args.Length == 2 ? Args[1] : new Expression(K.Product, 0, 1, null, Args.Skip(1).ToArray(), 0);
                return;
            }
            coef = Int(1); rest = this;
        }

        internal Expression Negate()
        {
            return Mul(new[] { Int(-1), this });
        }

        internal bool IsNegative
        {
            get { Expression c, r; Split(out c, out r); return c.Num.Sign < 0; }
        }

        internal static Expression Add(IEnumerable<Expression> terms)
        {
            BigInteger cn = 0, cd = 1;
            var monos = new SortedDictionary<string, Expression>(StringComparer.Ordinal);
            var coefs = new Dictionary<string, Expression>();
            foreach (var t in terms.SelectMany(t => t.Kind == K.Sum ? t.Args : new[] { t }))
            {
                if (t.Kind == K.Undefined) return Undefined;
                if (t.Kind == K.Number) { cn = cn * t.Den + t.Num * cd; cd *= t.Den; continue; }
                Expression c, m;
                t.Split(out c, out m);
                Expression old;
                coefs[m.Key] = coefs.TryGetValue(m.Key, out old) ? Rat(old.Num * c.Den + c.Num * old.Den, old.Den * c.Den) : c;
                monos[m.Key] = m;
            }
            var list = new List<Expression>();
            foreach (var m in monos)
            {
                if (!coefs[m.Key].Num.IsZero) list.Add(Mul(new[] { coefs[m.Key], m.Value }));
            }
            if (!cn.IsZero) list.Add(Rat(cn, cd));
            if (list.Count == 0) return Int(0);
            return list.Count == 1 ? list[0] : new Expression(K.Sum, 0, 1, null, list.ToArray(), 0);
        }

        internal static Expression Mul(IEnumerable<Expression> factors)
        {
            BigInteger cn = 1, cd = 1;
            var bases = new SortedDictionary<string, Expression>(StringComparer.Ordinal);
            var exps = new Dictionary<string, int>();
            foreach (var f in factors.SelectMany(f => f.Kind == K.Product ? f.Args : new[] { f }))
            {
                if (f.Kind == K.Undefined) return Undefined;
                if (f.Kind == K.Number) { cn *= f.Num; cd *= f.Den; continue; }
                var b = f.Kind == K.Power ? f.Args[0] : f;
                int e = f.Kind == K.Power ? f.Exp : 1;
                // A sum base is kept with a positive leading term, so a - b and b - a share one base.
                if (b.Kind == K.Sum && b.Args[0].IsNegative)
                {
                    b = Add(b.Args.Select(a => a.Negate()));
                    if (e % 2 != 0) cn = -cn;
                }
                int old;
                exps[b.Key] = (exps.TryGetValue(b.Key, out old) ? old : 0) + e;
                bases[b.Key] = b;
            }
            if (cn.IsZero) return Int(0);
            var list = new List<Expression>();
            foreach (var b in bases)
            {
                int e = exps[b.Key];
                if (e != 0) list.Add(e == 1 ? b.Value : new Expression(K.Power, 0, 1, null, new[] { b.Value }, e));
            }
            var coef = Rat(cn, cd);
            if (list.Count == 0) return coef;
            if (coef.IsNumber(1))
            {
                if (list.Count == 1) return list[0];
            }
            else list.Insert(0, coef);
            return new Expression(K.Product, 0, 1, null, list.ToArray(), 0);
        }

        internal static Expression Pow(Expression b, int n)
        {
            if (b.Kind == K.Undefined) return Undefined;
            if (n == 0) return Int(1);
            switch (b.Kind)
            {
                case K.Number:
                    if (b.Num.IsZero) return n > 0 ? b : Undefined;
                    var p = BigInteger.Pow(b.Num, Math.Abs(n));
                    var q = BigInteger.Pow(b.Den, Math.Abs(n));
                    return n > 0 ? Rat(p, q) : Rat(q, p);
                case K.Power: return Pow(b.Args[0], b.Exp * n);
                case K.Product: return Mul(b.Args.Select(a => Pow(a, n)));
                default: return Mul(new[] { new Expression(K.Power, 0, 1, null, new[] { b }, n) });
            }
        }

        internal Expression Map(Func<Expression, Expression> f)
        {
            switch (Kind)
            {
                case K.Sum: return Add(Args.Select(f));
                case K.Product: return Mul(Args.Select(f));
                case K.Power: return Pow(f(Args[0]), Exp);
                default: return this;
            }
        }

        internal bool Contains(Expression y)
        {
            return Is(y) || Args.Any(a => a.Contains(y));
        }

        public override string ToString()
        {
            return Infix.Print(this);
        }
    }

    public static class Operators
    {
        public static readonly Expression minusOne = Expression.Int(-1);

        public static Expression add(Expression x, Expression y) { return Expression.Add(new[] { x, y }); }
        public static Expression subtract(Expression x, Expression y) { return add(x, multiply(minusOne, y)); }
        public static Expression multiply(Expression x, Expression y) { return Expression.Mul(new[] { x, y }); }
        public static Expression divide(Expression x, Expression y) { return multiply(x, Expression.Pow(y, -1)); }
    }

    public static class Structure
    {
        /// <summary>
        /// Replaces every occurrence of y in x by r.
        /// </summary>
        public static Expression Substitute(Expression y, Expression r, Expression x)
        {
            return x.Is(y) ? r : x.Map(a => Substitute(y, r, a));
        }
    }

    public static class Algebraic
    {
        /// <summary>
        /// Multiplies products out over sums and positive integer powers of sums; a sum under a
        /// negative power stays a factor.
        /// </summary>
        public static Expression Expand(Expression x)
        {
            if (x.Kind == Expression.K.Sum) return Expression.Add(x.Args.Select(Expand));
            if (x.Kind != Expression.K.Product && x.Kind != Expression.K.Power) return x;

            var terms = new List<Expression> { Expression.Int(1) };
            foreach (var f in x.Kind == Expression.K.Product ? x.Args : new[] { x })
            {
                if (f.Kind == Expression.K.Power && f.Exp < 0)
                {
                    terms = Times(terms, new[] { Expression.Pow(Expand(f.Args[0]), f.Exp) });
                    continue;
                }
                int n = f.Kind == Expression.K.Power ? f.Exp : 1;
                var parts = Expand(f.Kind == Expression.K.Power ? f.Args[0] : f);
                for (int i = 0; i < n; i++)
                {
                    terms = Times(terms, parts.Kind == Expression.K.Sum ? parts.Args : new[] { parts });
                }
            }
            return Expression.Add(terms);
        }

        static List<Expression> Times(List<Expression> xs, Expression[] ys)
        {
            return xs.SelectMany(a => ys.Select(b => Expression.Mul(new[] { a, b }))).ToList();
        }
    }

    public static class Polynomial
    {
        /// <summary>
        /// The sum of the terms of x of degree k in symbol, divided by symbol^k. It is undefined
        /// when symbol stands in a denominator.
        /// </summary>
        public static Expression Coefficient(Expression symbol, int k, Expression x)
        {
            var e = Algebraic.Expand(x);
            if (e.Kind == Expression.K.Undefined) return e;
            var picked = new List<Expression>();
            foreach (var t in e.Kind == Expression.K.Sum ? e.Args : new[] { e })
            {
                int degree = 0;
                var rest = new List<Expression>();
                foreach (var f in t.Kind == Expression.K.Product ? t.Args : new[] { t })
                {
                    if (f.Is(symbol)) degree++;
                    else if (f.Kind == Expression.K.Power && f.Args[0].Is(symbol) && f.Exp > 0) degree += f.Exp;
                    else if (f.Contains(symbol)) return Expression.Undefined;
                    else rest.Add(f);
                }
                if (degree == k) picked.Add(Expression.Mul(rest));
            }
            return Expression.Add(picked);
        }
    }

    public static class Trigonometric
    {
        /// <summary>
        /// Returns 0 when x is zero as a rational function, otherwise x itself.
        /// </summary>
        public static Expression Simplify(Expression x)
        {
            Expression num, den;
            Fraction(x, out num, out den);
            return Algebraic.Expand(num).IsNumber(0) ? Expression.Int(0) : x;
        }

        static void Fraction(Expression x, out Expression num, out Expression den)
        {
            num = x; den = Expression.Int(1);
            if (x.Kind == Expression.K.Sum || x.Kind == Expression.K.Product)
            {
                bool sum = x.Kind == Expression.K.Sum;
                num = Expression.Int(sum ? 0 : 1);
                foreach (var a in x.Args)
                {
                    Expression n, d;
                    Fraction(a, out n, out d);
                    if (!sum) { num = Operators.multiply(num, n); den = Operators.multiply(den, d); }
                    else if (d.Is(den)) num = Operators.add(num, n);
                    else { num = Operators.add(Operators.multiply(num, d), Operators.multiply(n, den)); den = Operators.multiply(den, d); }
                }
            }
            else if (x.Kind == Expression.K.Power)
            {
                Expression n, d;
                Fraction(x.Args[0], out n, out d);
                num = Expression.Pow(x.Exp > 0 ? n : d, Math.Abs(x.Exp));
                den = Expression.Pow(x.Exp > 0 ? d : n, Math.Abs(x.Exp));
            }
            else if (x.Kind == Expression.K.Number)
            {
                num = Expression.Int(x.Num); den = Expression.Int(x.Den);
            }
        }
    }

    public static class Infix
    {
        /// <summary>
        /// Reads integers, symbols, + - * / ^, parentheses and unary minus; text that does not
        /// parse gives the undefined expression.
        /// </summary>
        public static Expression ParseOrUndefined(string text)
        {
            try
            {
                var p = new Parser(text);
                var e = p.Sum();
                return p.AtEnd ? e : Expression.Undefined;
            }
            catch (FormatException)
            {
                return Expression.Undefined;
            }
        }

        /// <summary>
        /// A leading '-' negates the whole rest of the text: a sum starts with a positive term, and
        /// a sum of negative terms prints as -(...).
        /// </summary>
        public static string Print(Expression x)
        {
            switch (x.Kind)
            {
                case Expression.K.Undefined: return "Undefined";
                case Expression.K.Symbol: return x.Name;
                case Expression.K.Number: return x.Den.IsOne ? x.Num.ToString() : x.Num + "/" + x.Den;
                case Expression.K.Sum:
                    var first = x.Args.FirstOrDefault(a => !a.IsNegative);
                    if (first == null) return "-(" + Print(x.Negate()) + ")";
                    var text = Print(first);
                    foreach (var t in x.Args.Where(a => a != first))
                    {
                        if (!t.IsNegative)
                        {
                            text += " + " + Print(t);
                            continue;
                        }
                        var n = t.Negate();
                        text += n.Kind == Expression.K.Sum ? " - (" + Print(n) + ")" : " - " + Print(n);
                    }
                    return text;
            }

            Expression coef, rest;
            x.Split(out coef, out rest);
            var num = new List<string>();
            var den = new List<string>();
            if (!BigInteger.Abs(coef.Num).IsOne) num.Add(BigInteger.Abs(coef.Num).ToString());
            if (!coef.Den.IsOne) den.Add(coef.Den.ToString());
            foreach (var f in rest.Kind == Expression.K.Product ? rest.Args : new[] { rest })
            {
                var b = f.Kind == Expression.K.Power ? f.Args[0] : f;
                int e = f.Kind == Expression.K.Power ? f.Exp : 1;
                var s = b.Kind == Expression.K.Sum ? "(" + Print(b) + ")" : Print(b);
                (e > 0 ? num : den).Add(Math.Abs(e) == 1 ? s : s + "^" + Math.Abs(e));
            }
            var str = num.Count == 0 ? "1" : string.Join("*", num);
            if (den.Count > 0) str += "/" + (den.Count == 1 ? den[0] : "(" + string.Join("*", den) + ")");
            return (coef.Num.Sign < 0 ? "-" : "") + str;
        }

        class Parser
        {
            readonly string s;
            int i;

            public Parser(string text) { s = text ?? ""; }

            public bool AtEnd { get { Skip(); return i == s.Length; } }

            void Skip() { while (i < s.Length && char.IsWhiteSpace(s[i])) i++; }

            bool Take(char c)
            {
                Skip();
                if (i < s.Length && s[i] == c) { i++; return true; }
                return false;
            }

            public Expression Sum()
            {
                var e = Product();
                while (true)
                {
                    if (Take('+')) e = Operators.add(e, Product());
                    else if (Take('-')) e = Operators.subtract(e, Product());
                    else return e;
                }
            }

            Expression Product()
            {
                var e = Unary();
                while (true)
                {
                    if (Take('*')) e = Operators.multiply(e, Unary());
                    else if (Take('/')) e = Operators.divide(e, Unary());
                    else return e;
                }
            }

            Expression Unary()
            {
                if (Take('-')) return Operators.multiply(Operators.minusOne, Unary());
                if (Take('+')) return Unary();
                var b = Atom();
                if (!Take('^')) return b;
                var n = Unary();
                if (n.Kind != Expression.K.Number || !n.Den.IsOne || BigInteger.Abs(n.Num) > int.MaxValue) throw new FormatException();
                return Expression.Pow(b, (int)n.Num);
            }

            Expression Atom()
            {
                Skip();
                if (Take('('))
                {
                    var e = Sum();
                    if (!Take(')')) throw new FormatException();
                    return e;
                }
                int start = i;
                if (i < s.Length && char.IsDigit(s[i]))
                {
                    while (i < s.Length && char.IsDigit(s[i])) i++;
                    return Expression.Int(BigInteger.Parse(s.Substring(start, i - start)));
                }
                if (i < s.Length && (char.IsLetter(s[i]) || s[i] == '_'))
                {
                    while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
                    return Expression.Sym(s.Substring(start, i - start));
                }
                throw new FormatException();
            }
        }
    }
}

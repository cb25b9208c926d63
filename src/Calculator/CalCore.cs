/*
 * Parses equation text such as "v_R1 + 2*i_L1 = v_n1" into eqLine objects (left and right lists of
 * terms, each with a name, a sign and scalar text) and keeps them in three lists. It searches
 * those lists for terms by name and rewrites them symbolically with MathNet.Symbolics. Names are
 * mapped through Std_FSharp before parsing, and results are turned back into eqLine with
 * eqLine.Parse. Other methods build coefficient matrices and vectors of "v_"/"i_" names as
 * strings, have a gpCommunicator evaluate matrix products, and format matrices as aligned text.
 * The instance keeps its equation lists, node_element_List, eq_Substitute_List and a counter for
 * fresh symbols a1, a2, … across calls.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using MathNet.Symbolics;
using Wasabi;

namespace Calculator
{
    //回路計算の核となるクラス
    public class CalCore
    {
        /// <summary>
        /// Equations added by build_eq_PD; the one-argument findbyNameinEqList,
        /// findSingleNodebyNameinEqList and ToString(string) read this list.
        /// </summary>
        public List<eqLine> eq_PD_List = new List<eqLine>();
        /// <summary>
        /// Equations added by build_eq_KCL; findSingleCurrentbyNameinKCLeq searches only this list.
        /// </summary>
        public List<eqLine> eq_KCL_List = new List<eqLine>();
        public List<eqLine> eq_LAW_List = new List<eqLine>();
        /// <summary>
        /// findVsCurrentInKCLEq clears this list before adding its single entry, while
        /// findIsVoltageInKCLEq only appends, so entries from the latter survive only if it runs
        /// after the former.
        /// </summary>
        public List<multi_element_indexer> vs_current_indexer = new List<multi_element_indexer>();
        public eqLine eq_KCL = new eqLine();

        /// <summary>
        /// findRInLAWEq appends to this list on every call; only AllClear empties it.
        /// </summary>
        public List<multi_element_indexer> R_indexer = new List<multi_element_indexer>();

        //節点一覧
        public List<string> node_element_List = new List<string>();

        public List<List<string>> rA = new List<List<string>>();
        public List<List<string>> rB = new List<List<string>>();

        //代入式一覧
        public List<eqLine> eq_Substitute_List = new List<eqLine>();
        /// <summary>
        /// Maps names as they appear in eqLine text to names for Infix parsing; ReplaceAllBy
        /// applies every pair as a plain substring replacement.
        /// </summary>
        Dictionary<string, string> Std_FSharp;
        Dictionary<string, string> FSharp_Std;
        /// <summary>
        /// Incremented before each use by Solve and Solve2, so the first fresh symbol is a1;
        /// AllClear does not reset it, so numbering continues across cleared runs.
        /// </summary>
        int coef_index = 0;

        /// <summary>
        /// Stores the dictionary references as given, so later changes the caller makes to them are
        /// seen here.
        /// </summary>
        public CalCore(Dictionary<string, string> _Std_FSharp, Dictionary<string, string> _FSharp_Std)
        {
            Std_FSharp = _Std_FSharp;
            FSharp_Std = _FSharp_Std;
        }

        public void build_eq_PD(string _eq_PD)
        {
            // Each call appends one parsed equation; earlier entries are kept.
            eq_PD_List.Add(Line_Parser(_eq_PD));
        }

        public void build_eq_PD(List<string> _eq_PD)
        {
            // Equations are appended in list order, so indexes returned by later searches follow
            // this order.
            foreach (var element in _eq_PD) {
                build_eq_PD(element);
            }
        }

        public void build_eq_KCL(string _eq_KCL)
        {
            // Same as build_eq_PD but appends to eq_KCL_List.
            eq_KCL_List.Add(Line_Parser(_eq_KCL));
        }

        public void build_eq_KCL(List<string> _eq_KCL)
        {
            foreach (var element in _eq_KCL)
            {
                build_eq_KCL(element);
            }
        }

        public void build_eq_LAW(string _eq_LAW)
        {
            // Same as build_eq_PD but appends to eq_LAW_List.
            eq_LAW_List.Add(Line_Parser(_eq_LAW));
        }

        public void build_eq_LAW(List<string> _eq_LAW)
        {
            foreach (var element in _eq_LAW) {
                build_eq_LAW(element);
            }
        }


        /// <summary>
        /// Splits the text into signed terms and hands each one to add_eq with the side it belongs
        /// to. Trace of "a+2*b=c": "a" is flushed at '+', the '+' starts the next token "+2*b",
        /// which is flushed to the left at '='. Then "c" is flushed to the right at the end, giving
        /// left [a, 2*b] and right [c].
        /// </summary>
        public eqLine Line_Parser(string target_eq)
        {
            eqLine target_eqLine = new eqLine();

            // Spaces are removed first, so "2 * b" and "2*b" give the same term.
            target_eq = target_eq.Replace(" ", "");

            StringBuilder token = new StringBuilder();
            bool ptr_left_eq = true;

            for (int i = 0; i < target_eq.Count();i++) {
                switch (target_eq[i]) {
                    // The finished token is flushed before the sign; the sign itself is then
                    // appended by the shared line below, so each later token begins with its own
                    // sign for add_eq to read.
                    case '+':
                        if (token.Length > 0) {
                            add_eq(token.ToString(), ref target_eqLine, ptr_left_eq);
                            token.Clear();
                        }

                        break;

                    // A '-' anywhere splits a term, so a minus inside a scalar, such as "2*-b",
                    // ends the token at that point.
                    case '-':
                        if (token.Length > 0) {
                            add_eq(token.ToString(), ref target_eqLine, ptr_left_eq);
                            token.Clear();
                        }
                        break;

                    // The continue skips appending '=' and switches later tokens to the right
                    // side; if the token is empty here, such as at the very start, the '=' is
                    // appended, the side does not switch, and add_eq later strips the '='.
                    case '=':
                        if (token.Length > 0) {
                            add_eq(token.ToString(), ref target_eqLine, ptr_left_eq);
                            token.Clear();
                            ptr_left_eq = false;
                            continue;
                        }
                        break;

                    // A ',' gets no special handling and is kept in the token like any other
                    // character.
                    case ',':
                        break;
                }

                token.Append(target_eq[i]);
            }

            // Flushes the last term onto whichever side is current; an input with no '=' therefore
            // puts every term on the left.
            if (token.Length > 0){
                add_eq(token.ToString(), ref target_eqLine, ptr_left_eq);
                token.Clear();
                ptr_left_eq = false;
            }

            return target_eqLine;
        }


        /// <summary>
        /// Turns one token into a term: a leading '+' or '-' sets the sign, the text before the
        /// last '*' becomes the scalar, and the text after it becomes the element name. For
        /// "-2*3*R1" this gives sign -1, scalar "2*3" and element "R1"; with no '*' the scalar is
        /// "1".
        /// </summary>
        void add_eq(string _element, ref eqLine _eq_Line, bool _ptr_left = false)
        {
            int _sign = 1;
            var toks = new StringBuilder();
            var scalarToks = new StringBuilder();
            _element = _element.Replace("=", "");

            // A first character that is not a sign is the start of the name, so it is kept in
            // toks; an empty _element throws here.
            switch (_element[0]) {
                case '+':
                    _sign = 1;
                    break;

                case '-':
                    _sign = -1;
                    break;

                default:
                    _sign = 1; 
                    toks.Append(_element[0]);
                    break;
            }

            bool isR = false;
            for (int i = 1; i < _element.Length; i++) {
                // On each '*' everything collected so far moves into the scalar, and the '*'
                // itself starts the new toks, so only the text after the last '*' stays as the
                // name.
                if (_element[i] == '*') {//それまで蓄えた文字列をスカラーに
                    isR = true;
                }

                if (isR) { 
                    scalarToks.Append(toks.ToString());
                    toks.Clear();
                    isR = false;
                }

                toks.Append(_element[i]);
            }

            // A term with no '*' gets the scalar "1", which the rest of the class treats as "no
            // coefficient".
            if (scalarToks.Length == 0) {
                scalarToks.Append("1");
            }

            // The leading '*' left by the loop is dropped; a token with nothing after its sign,
            // such as "+", leaves toks empty and this index throws IndexOutOfRangeException.
            if (toks.ToString()[0] == '*') {
                toks.Remove(0, 1);
            }

            if (_ptr_left) {
                _eq_Line.left.Add(new term(toks.ToString(), _sign, scalarToks.ToString()));
            }else {
                _eq_Line.right.Add(new term(toks.ToString(), _sign, scalarToks.ToString()));
            }
        }

        #region search and cancel
        /// <summary>
        /// Linear scan that compares with eqLine's == operator; whether two separately built equal
        /// equations match depends on how eqLine defines ==.
        /// </summary>
        public bool IsExist(List<eqLine> eqLineList,eqLine eq)
        {
            for (int i = 0; i < eqLineList.Count;i++) {
                if (eqLineList[i] == eq) { return true; }
            }

            return false;
        }

        /// <summary>
        /// 式のリスト全体を探索し
        /// </summary>
        public List<_indexer> findbyNameinEqList(string term_name)
        {
            // Searches only eq_PD_List.
            return findbyNameinEqList(eq_PD_List,term_name);
        }

        /// <summary>
        /// Returns one _indexer (equation index, true for the left side, term index) for each term
        /// whose name matches exactly; left-side hits come before right-side hits within each
        /// equation, and the list is empty when nothing matches.
        /// </summary>
        public List<_indexer> findbyNameinEqList(List<eqLine> _eq_List, string term_name)
        {
            List<_indexer> ret = new List<_indexer>();

            for (int i = 0; i < _eq_List.Count; i++)
            {
                for (int j = 0; j < _eq_List[i].left.Count; j++)
                {
                    if (_eq_List[i].left[j].element == term_name)
                    {
                        ret.Add(new _indexer(i, true, j));
                    }
                }
                for (int j = 0; j < _eq_List[i].right.Count; j++)
                {
                    if (_eq_List[i].right[j].element == term_name)
                    {
                        ret.Add(new _indexer(i, false, j));
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Searches a single equation; ptr is written as the equation index of every hit because
        /// the equation is not taken from a list here.
        /// </summary>
        public List<_indexer> findbyNameinEqList(string term_name, eqLine target_term, int ptr = 0)
        {
            List<_indexer> ret = new List<_indexer>();

            for (int i = 0; i < target_term.left.Count; i++)
            {
                if (target_term.left[i].element == term_name)
                {
                    ret.Add(new _indexer(ptr, true, i));
                }
            }
            for (int i = 0; i < target_term.right.Count; i++)
            {
                if (target_term.right[i].element == term_name)
                {
                    ret.Add(new _indexer(ptr, false, i));
                }
            }
            return ret;
        }


        /// <summary>
        /// Gets the single node list.
        /// </summary>
        /// <returns>The single node list.</returns>
        public List<_node_indexer> findSingleNodebyNameinEqList(bool optimize_node_list = false)
        {
            
            // Looks only at PD equations with exactly one term on each side, such as "v_n1 =
            // v_R1". For each one it records the first node in node_element_List whose "v_" name
            // occurs there, with left-side hits preferred.
            List<_node_indexer> ret = new List<_node_indexer>();

            for (int i = 0; i < eq_PD_List.Count; i++)
            {
                if (eq_PD_List[i].left.Count == 1 && eq_PD_List[i].right.Count == 1)
                {
                    List<_indexer> target_term = new List<_indexer>();

                    for(int j = 0;j < node_element_List.Count;j++){
                        // target_term is replaced on each node tried; the break below stops at the
                        // first node that occurs, so each equation contributes at most one entry.
                        target_term = findbyNameinEqList("v_" + node_element_List[j], eq_PD_List[i]);

                        if(target_term.Count != 0){
                            ret.Add(new _node_indexer(i, target_term[0].left, target_term[0].i_term,node_element_List[j]));
                            break;
                        }
                    }
                }
            }

            // Keeps the first entry per node name; the returned value is still ret, so repeated
            // node names stay in the result, and only the reordering below uses the de-duplicated
            // list.
            var list_optimized = already_substituted_node(ret);

            //代入済みノードを省するか
            //代入済みの未知数を含むノードを減らすことで計算の短縮化ができる
            //又は代入すべきでない未知数を持つノードを探すことができる
            if (optimize_node_list) {
                // Moves the nodes found here to the front of node_element_List, replacing that
                // list with a new one.
                optimaize_node_list(list_optimized);
            }

            return ret;
        }

        public List<_indexer> findSingleCurrentbyNameinKCLeq(string term_name)
        {
            // Only equations with exactly two terms in total are kept, such as "i_R1 = i_V1";
            // "i_R1 + i_R2 = 0" has three terms because "0" is stored as a term.
            List<_indexer> index = findbyNameinEqList(eq_KCL_List, "i_" + term_name);

            List<_indexer> ret = new List<_indexer>();

            foreach (var element in index) {
                if (eq_KCL_List[element.i_eqList].left.Count + eq_KCL_List[element.i_eqList].right.Count == 2) {
                    ret.Add(element);
                }
            }

            return ret;
        }

        /// <summary>
        /// Exact string comparison, stopping at the first match; false for an empty list.
        /// </summary>
        public bool nameInlist(List<string> list, string name)
        {
            bool ret = false;

            foreach (var eq in list) {
                if (eq == name) {
                    ret = true;
                    break;
                }
            }

            return ret;
        }


        /// <summary>
        /// True when any entry points at equation index index.
        /// </summary>
        public bool nodeindexInlist(List<_node_indexer> list, int index)
        {
            bool ret = false;

            foreach (var eq in list)
            {
                if (eq.i_eqList == index)
                {
                    ret = true;
                    break;
                }
            }

            return ret;
        }

        public bool indexInlist(List<int> list,int index)
        {
            bool ret = false;

            foreach (var eq in list) {
                if (eq == index) {
                    ret = true;
                    break;
                }
            }
        

            return ret;
        }


        #endregion

        /// <summary>
        /// <param name="eq">対象となる方程式</param>
        /// <param name="vs_name">対象となる回路素子の名前の集合</param> 
        /// </summary>
        public void findVsCurrentInKCLEq(List<eqLine> eq, List<string> vs_name,int index = 0)
        {
            // Clears the list first and then adds one entry for vs_name[index] only; index must be
            // a valid position in vs_name.
            vs_current_indexer.Clear();
            multi_element_indexer _indexer = new multi_element_indexer();
            _indexer.element_name = vs_name[index];
            _indexer.index = findbyNameinEqList(eq, "i_" + vs_name[index]);
            
            vs_current_indexer.Add(_indexer);
        }

        /// <summary>
        /// Appends one entry per name, holding the positions of its "v_" term in eq; names with no
        /// hit still get an entry with an empty index list.
        /// </summary>
        public void findIsVoltageInKCLEq(List<eqLine> eq, List<string> is_name)
        {
            foreach (var element in is_name) {
                multi_element_indexer _indexer = new multi_element_indexer();
                _indexer.element_name = element;
                _indexer.index = findbyNameinEqList(eq, "v_" + element);
                vs_current_indexer.Add(_indexer);
            }
        }

        /// <summary>
        /// Appends without clearing, so calling it twice for the same names duplicates entries in
        /// R_indexer.
        /// </summary>
        public void findRInLAWEq(List<eqLine> eq, List<string> R_name)
        {
            foreach (var element in R_name) {
                multi_element_indexer _indexer = new multi_element_indexer();
                _indexer.element_name = element;
                _indexer.index = findbyNameinEqList(eq, "v_" + element);
                R_indexer.Add(_indexer);
            }
        }

        #region new version substitution of equations
        // 代入式の一般化
        // substitute(式リスト,代入対象名称,代入式リスト) -> ()

        /// <summary>
        /// 変数target_term_nameを_insertと置き換える
        /// </summary>
        /// <param name="_eq_List">検索対象</param>
        /// <param name="target_term_name">置き換える対象の名前</param>
        /// <param name="_insert">代入する対象の名前</param>
        public void substitute(ref List<eqLine> _eq_List, string target_term_name, List<term> _insert)
        {
            // Records "target = insert" in eq_Substitute_List unless IsExist already finds it
            // there, so the list keeps every substitution made on this instance; AllClear does not
            // empty it.
            if (!IsExist(eq_Substitute_List, new eqLine(new term(target_term_name, 1, "1"), _insert))) {
                eq_Substitute_List.Add(new eqLine(new term(target_term_name, 1, "1"), _insert));
            }

            // Each side of every equation becomes one Expression: eqLine text, names mapped by
            // Std_FSharp, then parsed. Index i of eq_List_L and of eq_List_R belong to the same
            // equation.
            var eq_List_L = ToExpression(ReplaceAllBy(EqLineToString(_eq_List, true), Std_FSharp));
            var eq_List_R = ToExpression(ReplaceAllBy(EqLineToString(_eq_List, false), Std_FSharp));

            // Std_FSharp[target_term_name] throws KeyNotFoundException when the name has no entry,
            // so only mapped names can be substituted.
            SymbolValue svC = new SymbolValue(Infix.ParseOrUndefined(Std_FSharp[target_term_name]), Infix.ParseOrUndefined(ReplaceAllBy(eqLine.ToString(_insert), Std_FSharp)));

            // The same rule is applied to both sides separately; the rebuild below pairs them by
            // index and relies on SU.ApplyEQs keeping one entry per equation.
            eq_List_L = SU.ApplyEQs(eq_List_L, svC);
            eq_List_R = SU.ApplyEQs(eq_List_R, svC);

            // The caller's list object is emptied and refilled, so anyone holding a reference to
            // it sees the rewritten equations.
            _eq_List.Clear();
            for (int i = 0; i < eq_List_L.Count; i++) {
                _eq_List.Add(eqLine.Parse(eq_List_L[i], eq_List_R[i], Std_FSharp));
            }

            
        }


        /// <summary>
        /// One string per equation for the chosen side, built by eqLine.ToString, in the order of
        /// e.
        /// </summary>
        List<string> EqLineToString(List<eqLine> e,bool left_side = true)
        {
            List<string> ret = new List<string>();
            if (left_side) {
                foreach (var eq in e) {
                    ret.Add(eqLine.ToString(eq.left));
                }
            }else {
                foreach (var eq in e) {
                    ret.Add(eqLine.ToString(eq.right));
                }               
            }


            return ret;
        }

        List<Expression> ToExpression(List<string> str)
        {
            List<Expression> exp = new List<Expression>();

            foreach (var element in str) {
                // ParseOrUndefined yields Undefined instead of throwing for text it cannot parse,
                // so a bad equation shows up as an Undefined entry rather than an exception here.
                exp.Add(Infix.ParseOrUndefined(element));
            }

            return exp;
        }


        /// <summary>
        /// Applies every dictionary pair in enumeration order, each on the output of the previous
        /// one. Matching is by substring, so a key "R1" also changes the "R1" inside "R10".
        /// </summary>
        List<string> ReplaceAllBy(List<string> exp, Dictionary<string, string> dic)
        {
            List<string> ret = new List<string>();
            string tmp;
            foreach (var element in exp) {
                tmp = element;
                foreach (var i_key in dic) {
                    tmp = tmp.Replace(i_key.Key, i_key.Value);
                }
                ret.Add(tmp);
            }
            return ret;
        }

        void DebugList(List<string> str)
        {
            foreach (var element in str) {
                
            }
        }

        /// <summary>
        /// Single-string form of the list version above, with the same order and substring rules.
        /// </summary>
        string ReplaceAllBy(string exp, Dictionary<string, string> dic)
        {
            string ret = exp;
            foreach (var i_key in dic) {
                ret = ret.Replace(i_key.Key, i_key.Value);
            }
            return ret;
        }

        #endregion

        /// <summary>
        /// Returns new terms; the input list is not changed and scalar.element is not used. Signs
        /// multiply, and a scalar of "1" on either side is dropped from the text: scalar (-1, "R1")
        /// times term (1, "2") gives (-1, "R1*2"), while (-1, "1") times (1, "2") gives (-1, "2").
        /// </summary>
        public List<term> Multiply_scalar(term scalar, List<term> term)
        {
            List<Calculator.term> ret = new List<Calculator.term>();

            for (int i = 0; i < term.Count; i++) {

                ret.Add(new Calculator.term(term[i].element, scalar.sign * term[i].sign, scalar.scalar == "1" ? term[i].scalar : term[i].scalar == "1" ? scalar.scalar : scalar.scalar + "*" + term[i].scalar));
            }
            return ret;
        }

        /// <summary>
        /// termAを右辺に代入した形にして返す
        /// </summary>
        public eqLine termA_equals_any(eqLine target_eq, term termA)
        {
            
            // Both sides and termA pass through Std_FSharp and Infix parsing. The static Solve
            // isolates termA, and eqLine.Parse builds "termA = solution" from the symbolic result.
            var termA_ = Infix.ParseOrUndefined(ReplaceAllBy(eqLine.ToString(termA), Std_FSharp));
            var solved_eq = Solve(Infix.ParseOrUndefined(ReplaceAllBy(eqLine.ToString(target_eq.left), Std_FSharp)), Infix.ParseOrUndefined(ReplaceAllBy(eqLine.ToString(target_eq.right), Std_FSharp)), termA_);
            return eqLine.Parse(termA_, solved_eq, Std_FSharp);

        }

        /// <summary>
        /// Swaps the two references, so whatever the ref arguments point at trades places without
        /// any term being copied.
        /// </summary>
        public void swap_term_List(ref List<term> a, ref List<term> b)
        {
            List<term> tmp = a;
            a = b;
            b = tmp;
        }

        /// <summary>
        /// Needs at least two indexers and reads only the first two. A right-side term has its sign
        /// negated so both are compared as if moved to the left. The result is true when those
        /// signs differ and the scalar text matches exactly, so "2" and "2.0" never cancel.
        /// </summary>
        public bool can_cancel(List<eqLine> _eq,List<_indexer> index){
            term term_a;
            if(index[0].left){
                term_a = _eq[index[0].i_eqList].left[index[0].i_term];
            }else{
                term_a = _eq[index[0].i_eqList].right[index[0].i_term];
                term_a.sign *= -1;
            }

            term term_b;
            if(index[1].left){
                term_b = _eq[index[1].i_eqList].left[index[1].i_term];
            }else{
                term_b = _eq[index[1].i_eqList].right[index[1].i_term];
                term_b.sign *= -1;
            }

            if(term_a.sign != term_b.sign && term_a.scalar == term_b.scalar){
                return true;
            }

            return false;
            
        }

#region Symbolics Equations Solver

        public Expression Solve(Expression left_eq, Expression right_eq, Expression ForSymbol, List<SymbolValue> replacedList)
        {
            // Moves everything to one side as right - left and expands it, so the equation reads
            // coef*x + r = 0 with x = ForSymbol.
            Expression target = Algebraic.Expand(Operators.add(Operators.multiply(Operators.minusOne, left_eq), right_eq));
            // Takes only the coefficient of the first power of ForSymbol, so the method assumes
            // ForSymbol appears linearly; higher powers stay inside r.
            Expression coef = Polynomial.Coefficient(ForSymbol, 1, target);// S(a,f(x)) = a のaがcoef.

            // The test is on printed text, so only coefficients that print exactly as "1" or "-1"
            // take the direct path, which returns -r/coef.
            if (Infix.Print(coef) == "-1" || Infix.Print(coef) == "1") {//係数が1か-1なら
                target = Algebraic.Expand(Operators.subtract(target, Operators.multiply(coef, ForSymbol)));
                return Operators.multiply(Operators.minusOne, Operators.divide(target, coef));//-a-b*xの形になっている
            }else {
                // Any other coefficient is named by a fresh symbol a<k> stored with it in
                // replacedList, and the result is -r/a<k>. Example: 2*x = y gives target y - 2*x,
                // coef -2, r = y, so the method returns -y/a1 and stores a1 = -2, which is x =
                // y/2.
                replacedList.Add(new SymbolValue((Expression)("a" + (coef_index += 1)), coef));//a = coefを追加
                target = Algebraic.Expand(Operators.subtract(target, Operators.multiply(coef, ForSymbol)));//-a-b*xの形にしておく
                return Operators.multiply(Operators.minusOne, Operators.divide(target, replacedList[replacedList.Count - 1].Symbol));//aによる置き換えをしておく
            }
        }


        //0にして計算するvariation
        public Expression Solve2(Expression left_eq, Expression right_eq, Expression ForSymbol, List<SymbolValue> replacedList)
        {
     
            // Same rearrangement to coef*x + r = 0 as in Solve.
            Expression target = Algebraic.Expand(Operators.add(Operators.multiply(Operators.minusOne, left_eq), right_eq));
            Expression coef = Polynomial.Coefficient(ForSymbol, 1, target);// S(a,f(x)) = a のaがcoef.

            if (Infix.Print(coef) == "-1" || Infix.Print(coef) == "1") {//係数が1か-1なら
                target = Algebraic.Expand(Operators.subtract(target, Operators.multiply(coef, ForSymbol)));
                return Operators.multiply(Operators.minusOne, Operators.divide(target, coef));//-a-b*xの形になっている
            } else {
                // Here the fresh symbol stands for -1/coef, so the result is r*a<k> with no
                // division. For 2*x = y, a1 = 1/2 and the result is y*a1.
                replacedList.Add(new SymbolValue((Expression)("a" + (coef_index += 1)), Operators.divide(Operators.minusOne, coef)));//a = coefを追加
                target = Algebraic.Expand(Operators.subtract(target, Operators.multiply(coef, ForSymbol)));//-a-b*xの形にしておく
                return Operators.multiply(target, replacedList[replacedList.Count - 1].Symbol);//aによる置き換えをしておく
            }
        }

        /// <summary>
        /// Solves without fresh symbols: the result is -r/coef passed through
        /// Trigonometric.Simplify, with r being everything in (right - left) except the first-power
        /// ForSymbol term.
        /// </summary>
        public static Expression Solve(Expression left_eq, Expression right_eq, Expression ForSymbol)
        {
            Expression target = Algebraic.Expand(Operators.add(Operators.multiply(Operators.minusOne, left_eq), right_eq));
            Expression coef = Polynomial.Coefficient(ForSymbol, 1, target);// S(a,f(x)) = a のaがcoef.

            target = Algebraic.Expand(Operators.subtract(target, Operators.multiply(coef, ForSymbol)));//-a-b*xの形にしておく
            return Trigonometric.Simplify(Operators.multiply(Operators.minusOne, Operators.divide(target, coef)));
        }

        /// <summary>
        /// Eliminates equations from the back while num is above begin_R_Index - 1. For each one,
        /// the left-side name with underscores removed ("v_R1" becomes "vR1") is solved for with
        /// Solve2, the rule is stored in substitutedList, the last equation is dropped, and the
        /// rule is applied to the rest. With 5 equations and begin_R_Index 2, indexes 4, 3 and 2
        /// are processed and 2 remain.
        /// </summary>
        public List<Expression> RecursionToFirstResistance(List<Expression> eq, List<string> eq_left_list, List<SymbolValue> substitutedList, List<SymbolValue> replacedList, int begin_R_Index, int num)
        {
            if (num == begin_R_Index - 1) {
                return eq;

            }
            else {
                var target_R = Infix.ParseOrUndefined(eq_left_list[num].Replace("_", ""));
                // The symbol is solved from "symbol = eq[num]", so an occurrence of the same
                // symbol inside eq[num] is folded into the coefficient.
                var solved_target_R = Solve2(target_R, eq[num], target_R, replacedList);
                substitutedList.Add(new SymbolValue(target_R, solved_target_R));
                // Removes the last entry rather than entry num, so the first call has to pass num
                // equal to eq.Count - 1 for the solved equation to be the one removed.
                eq.RemoveAt(eq.Count - 1);

                eq = SU.ApplyEQs(eq, substitutedList[substitutedList.Count - 1]);


                // Recurses with the new last index; a starting num below begin_R_Index - 1 never
                // meets the stop condition.
                return RecursionToFirstResistance(eq, eq_left_list, substitutedList, replacedList, begin_R_Index, eq.Count - 1);
            }
        }

        /// <summary>
        /// Same elimination as the overload above but with the static Solve, so no fresh a&lt;k&gt;
        /// symbols are made; it also writes num to the console on each step.
        /// </summary>
        public List<Expression> RecursionToFirstResistance(List<Expression> eq, List<string> eq_left_list, List<SymbolValue> substitutedList,int begin_R_Index, int num)
        {
            Console.WriteLine(num);

            if (num == begin_R_Index - 1) {
                return eq;

            }
            else {
                var target_R = Infix.ParseOrUndefined(eq_left_list[num].Replace("_", ""));
                var solved_target_R = Solve(target_R, eq[num], target_R);
                substitutedList.Add(new SymbolValue(target_R, solved_target_R));
                eq.RemoveAt(eq.Count - 1);

                eq = SU.ApplyEQs(eq, substitutedList[substitutedList.Count - 1]);


                return RecursionToFirstResistance(eq, eq_left_list, substitutedList, begin_R_Index, eq.Count - 1);
            }
        }
#endregion

        /// <summary>
        /// Walks R_List from last to first, applying each rule to eq and then, through
        /// SU.ApplyEQsRangeTo with position i, to R_List itself. R_List is passed by ref, so the
        /// reassigned list reaches the caller.
        /// </summary>
        public void Represents_R_in_Free(List<Expression> eq,ref List<SymbolValue> R_List)
        {
            for (int i = R_List.Count - 1; i >= 0; i--) {
                eq = SU.ApplyEQs(eq, R_List[i]);
                R_List = SU.ApplyEQsRangeTo(R_List, R_List[i], i);
            }
        }
        #region Mathematics Go on

        /// <summary>
        /// Each equation is recast by solving for the term "0" after one is appended to a copy of
        /// its left side. Equations that already read "x = 0" are kept as they are.
        /// </summary>
        public List<eqLine> zero_equals(List<eqLine> eq)
        {
            List<eqLine> ret = new List<eqLine>();
            foreach (var element in eq) {
                // An equation already reading "0" alone on either side is added as the same
                // object, without rewriting.
                if(element.left.Count == 1 && element.left[0].element == "0" || element.right.Count == 1 && element.right[0].element == "0") {
                    ret.Add(element);
                    continue;
                }
                    
                // The left terms are put in front of a "0" term on the left; solving for "0" and
                // swapping the sides then yields an equation with "0" on its right.
                eqLine appended = new eqLine(new term("0", 1, "1"), element.right);
                appended.left.InsertRange(0, element.left);
                eqLine tmp = termA_equals_any(appended, new term("0", 1, "1"));
                swap_term_List(ref tmp.left, ref tmp.right);
                ret.Add(tmp);

                
            }
            return ret;
        }

        #endregion

        /// <summary>
        /// Builds one row per equation and one column per name in vec, using only left-side terms.
        /// Matching coefficients are joined as text with their signs, so left "x - 2*x" and vec [x,
        /// y] give the row ["1-2", "0"].
        /// </summary>
        public List<List<string>> make_coef_matrix(List<eqLine> eq,List<string> vec)
        {
            List<List<string>> ret = new List<List<string>>();

            foreach (var element in eq) {
                List<string> tmp = new List<string>();
                foreach (var v in vec) {
                    StringBuilder builder = new StringBuilder();

                    foreach (var term in element.left) {
                        if (term.element != v) { continue; }
                            
                        if(builder.Length > 0){
                            // A scalar of "1" is written as "1", otherwise as the scalar text;
                            // entries after the first always carry an explicit sign.
                            builder.AppendFormat("{0}{1}{2}",signTostr(term.sign,false),term.scalar == "1" ? "" : term.scalar,term.scalar != "1" ? "" : "1");
                        }else{
                            // The first entry drops a leading "+" but keeps "-"; signTostr gives
                            // "-" for any sign of zero or below.
                            builder.AppendFormat("{0}{1}{2}", signTostr(term.sign, true),term.scalar == "1" ? "" : term.scalar,term.scalar != "1" ? "" : "1");
                        } 
                    }
                    // "0" marks a name that does not occur on the left of this equation.
                    if(builder.Length == 0)builder.Append("0");
                    tmp.Add(builder.ToString());


                }
                ret.Add(tmp);
            }
            
            return ret;
        }

        /// <summary>
        /// Selects prefixes by sw: 0 gives v_ for L and trans and i_ for C; 1 swaps them; 2 gives
        /// v_ for V; any other value gives i_ for V. With tex the name is wrapped in braces, for
        /// example "v_{L1}".
        /// </summary>
        public List<string> make_vector(List<string> L, List<string> C, List<string> trans, List<string> V, int sw,bool tex = false)
        {
            List<string> ret = new List<string>();
            switch (sw) {
                case 0:
                    ret.AddRange(combine_str_List(L, "v_", tex));
                    ret.AddRange(combine_str_List(C, "i_", tex));
                    ret.AddRange(combine_str_List(trans, "v_", tex));
                    break;

                case 1:
                    ret.AddRange(combine_str_List(L, "i_", tex));
                    ret.AddRange(combine_str_List(C, "v_", tex));
                    ret.AddRange(combine_str_List(trans, "i_", tex));
                    break;

                case 2:
                    ret.AddRange(combine_str_List(V, "v_", tex));
                    break;

                default:
                    ret.AddRange(combine_str_List(V, "i_", tex));
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Node voltages come first, then a v_/i_ pair for every element of V, I, L, trans, C and
        /// R, in that group order.
        /// </summary>
        public List<string> make_vector(List<string> L, List<string> C, List<string> R, List<string> trans, List<string> V, List<string> I, List<string> Node)
        {
            List<string> ret = new List<string>();
            foreach (var element in Node) {
                ret.Add("v_" + element);
            }
            
            ret.AddRange(make_vector(V));
            ret.AddRange(make_vector(I));
            ret.AddRange(make_vector(L));
            ret.AddRange(make_vector(trans));
            ret.AddRange(make_vector(C));
            ret.AddRange(make_vector(R));

            return ret;
        }
        /// <summary>
        /// Each name yields two entries, voltage then current: [R1, R2] gives v_R1, i_R1, v_R2,
        /// i_R2.
        /// </summary>
        public List<string> make_vector(List<string> element)
        {
            List<string> ret = new List<string>();

            for (int i = 0; i < element.Count; i++) {
                ret.Add("v_" + element[i]);
                ret.Add("i_" + element[i]);
            }

            return ret;
        }

        public List<string> make_vector_as_default_free(List<string> L, List<string> C, List<string> trans, List<string> V, List<string> I,List<string> GND_Node)
        {
            List<string> ret = new List<string>();
            foreach (var element in L) {
                ret.Add("i_" + element);    
            }

            foreach (var element in trans) {
                ret.Add("i_" + element);
            }

            foreach (var element in I) {
                ret.Add("i_" + element);
            }

            foreach (var element in C) {
                ret.Add("v_" + element);
            }

            foreach (var element in V) {
                ret.Add("v_" + element);
            }

            foreach (var element in GND_Node) {
                ret.Add("v_" + element);
            }
            
            return ret;
        }

        /// <summary>
        /// Every ordered pair of distinct 1-based positions gives "M" followed by both numbers, so
        /// three entries give M12, M13, M21, M23, M31 and M32.
        /// </summary>
        public List<string> make_mutual_List(List<string> E)
        {
            List<string> ret = new List<string>();
            for(int i = 0;i < E.Count;i++){
                for (int j = 0; j < E.Count; j++) {
                    if (i != j) {
                        ret.Add("M" + (i + 1).ToString() + (j + 1).ToString());
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Each entry must start with "v_" or "i_" and have at least two characters; other prefixes
        /// add nothing. With i == -1, "v_R1" gives iR1 = 1/R1 * vR1 and "i_R1" gives vR1 = R1 *
        /// iR1. Any other i swaps which variable is expressed, so "v_R1" gives vR1 = R1 * iR1.
        /// </summary>
        public List<SymbolValue> MakeCoeffByOhm(List<string> y,int i = -1)
        {
            List<SymbolValue> ret = new List<SymbolValue>();
            string eq_name = ""; 

            if(i == -1){
                foreach (var element in y) {
                    eq_name = element.Substring(2, element.Count() - 2);
                    if (element.Substring(0, 2) == "v_") {
                        ret.Add(new SymbolValue(Infix.ParseOrUndefined("i" + eq_name), Infix.ParseOrUndefined("1/" + eq_name + "* v" + eq_name)));

                    }else if (element.Substring(0, 2) == "i_") {
                        ret.Add(new SymbolValue(Infix.ParseOrUndefined("v" + eq_name), Infix.ParseOrUndefined(eq_name + "* i" + eq_name)));
                    }
                }
            } else {
                foreach (var element in y) {
                    eq_name = element.Substring(2, element.Count() - 2);
                    if (element.Substring(0, 2) == "v_") {
                        ret.Add(new SymbolValue(Infix.ParseOrUndefined("v" + eq_name), Infix.ParseOrUndefined(eq_name + "* i" + eq_name)));

                    }else if (element.Substring(0, 2) == "i_") {
                        ret.Add(new SymbolValue(Infix.ParseOrUndefined("i" + eq_name), Infix.ParseOrUndefined("1/" + eq_name + "* v" + eq_name)));
                    }
                }            
            }

            return ret;
        }


        /// <summary>
        /// Takes the block of Gmat below the first z.Count rows and right of the first w.Count
        /// columns, and writes each entry as "-1*G*K" using the K of that column. Entries on the
        /// block's diagonal get a leading "1 ", which gives the text of the identity minus that
        /// block times diag(K).
        /// </summary>
        public List<List<string>> Make_MR_Matrix(List<List<string>> Gmat,List<string> w,List<string> z,List<string>R,List<string> K)
        {
            List<List<string>> ret = new List<List<string>>(); 
            int zero_count = 0;//0埋め用

            for (int i = z.Count;i < Gmat.Count;i++){
                List<string> tmp = new List<string>();
                for(int j = w.Count;j < Gmat[0].Count;j++){
                    // zero_count equals the row's offset into the block, and tmp.Count equals the
                    // column offset, so the "1" lands only where they match; K needs an entry for
                    // every column of the block.
                    tmp.Add(zero_count == tmp.Count ? "1 -1*" + Gmat[i][j] + "*" + K[j - w.Count] : "-1*" + Gmat[i][j] + "*" + K[j - w.Count]);
                }
                ret.Add(tmp);

                ++zero_count;
            }

            return ret;
        }

        /// <summary>
        /// Returns the block below the first z.Count rows and within the first w.Count columns.
        /// </summary>
        public List<List<string>> Make_BR_Matrix(List<List<string>> Gmat,List<string> w,List<string> z)
        {
            List<List<string>> ret = new List<List<string>>();

            for (int i = z.Count; i < Gmat.Count; i++) {
                List<string> tmp = new List<string>();
                for (int j = 0; j < w.Count; j++) {
                    tmp.Add(Gmat[i][j]);
                }
                ret.Add(tmp);
            }

            return ret;
        }

        /// <summary>
        /// Builds the z-side result in two GP runs. The first computes m = GR*w from GRmat and w.
        /// The second evaluates G11*w plus, for each K[i], column i of the upper-right block times
        /// K[i] times m[i].
        /// </summary>
        public List<string> z_w_combination(List<List<string>> Gmat,List<List<string>> GRmat,List<string> w,List<string>z,List<string> K,gpCommunicator gp)
        {
            List<List<string>> A_matrix = new List<List<string>>();
            // A is the upper-left block: the first z.Count rows and first w.Count columns of Gmat.
            for (int i = 0; i < z.Count; i++) {
                List<string> tmp = new List<string>();
                for (int j = 0; j < w.Count; j++) {
                    tmp.Add(Gmat[i][j]);
                }
                A_matrix.Add(tmp);
            }

            string beginning_part_of_r_equation = gp.GetPariMatrix(A_matrix,"-1","G11");


            //combine m = B*w
            string declare_of_B = string.Format("{0};w={1};",gp.GetPariMatrix(GRmat, "-1","GR"),gp.toGPMatrix(w,false)) ;
            // This GP result must have at least K.Count entries, since the loop below indexes it
            // by each position of K.
            List<string> m_equals_B_mul_w = gp.VectorParserfromGP(gp.cmd_to_GP(gp.tmp_path + gp.tmp_str,"GR*w",declare_of_B));

            List<List<string>> C_matrix = new List<List<string>>();
            // C is the upper-right block: the first z.Count rows from column w.Count to the width
            // of row 0.
            for(int i = 0;i < z.Count;i++){
                List<string> tmp = new List<string>();
                for(int j = w.Count;j < Gmat[0].Count;j++){
                    tmp.Add(Gmat[i][j]);
                }
                C_matrix.Add(tmp);
            }

            StringBuilder builder = new StringBuilder("G11*w+");
            for (int i = 0; i < K.Count; i++) {
                builder.AppendFormat("{0}*({1})*({2}) +",gp.toGPVector(GetColumnVector(C_matrix,i)),K[i],m_equals_B_mul_w[i]);
            }
            // Drops the trailing '+' left by the loop, or the one after "G11*w" if K is empty.
            builder.Remove(builder.Length - 1,1);


            string latter_part_of_r_equation = builder.ToString();
            // G11 and w are declared to GP before latter_part_of_r_equation is evaluated, because
            // that expression uses both names.
            string declare_w = beginning_part_of_r_equation +  ";w=" + gp.toGPMatrix(w,false) +";";

            return gp.VectorParserfromGP(gp.cmd_to_GP(gp.tmp_path + gp.tmp_str,latter_part_of_r_equation, declare_w));
            
        }

        /// <summary>
        /// Asks GP for GR*w, declaring GR from GRmat and w as a vector first, and returns the
        /// parsed entries.
        /// </summary>
        public List<string> y_w_combination(List<List<string>> GRmat,List<string> w,gpCommunicator gp)
        {
            string init = gp.GetPariMatrix(GRmat, "-1", "GR") + ";";
            string wVec = "w=" + gp.toGPVector(w) + ";";
            string GP_cmd = gp.cmd_to_GP(gp.tmp_path + gp.tmp_str,"GR*w", init + wVec);

            return gp.VectorParserfromGP(GP_cmd);
        }

        /// <summary>
        /// Element-wise K[i]*(y[i]), with y[i] in parentheses so a sum inside it is multiplied as a
        /// whole; K needs at least y.Count entries.
        /// </summary>
        public List<string> u_w_combination(List<string> y,List<string> K)
        {
            List<string> ret = new List<string>();


            for(int i = 0;i < y.Count;i++){
                ret.Add(K[i]+"*(" + y[i] + ")");
            }

            return ret;
        }

        /// <summary>
        /// Collects entry num of each row in row order; a row shorter than num + 1 contributes
        /// nothing, so the result can be shorter than mat.Count.
        /// </summary>
        public List<string> GetColumnVector(List<List<string>> mat,int num)
        {
            List<string> ret = new List<string>();
            for (int i = 0; i < mat.Count; i++) {
                for (int j = 0; j < mat[i].Count; j++) {
                    if (j == num) { ret.Add(mat[i][j]); }
                }
            }
            return ret;
        }


        public List<string> combine_str_List(List<string> li_str,string pre_str,bool tex = false)
        {
            List<string> ret = new List<string>();
            foreach (var element in li_str) {
                if (tex) {
                    ret.Add(pre_str + "{" + element + "}");
                } else {
                    ret.Add(pre_str + element);
                }
 
            }
            return ret;
        }

        /// <summary>
        /// Joins three matrices side by side, with as many rows as the tallest one. A shorter
        /// matrix is padded with "0" entries as wide as its first row, so any matrix with no rows
        /// throws when it has to be padded. Example: 2×2, 1×3 and 2×1 inputs give two rows of six,
        /// the second with three "0" in the middle.
        /// </summary>
        public List<List<string>> combine_3matrices(List<List<string>> M1, List<List<string>> M2, List<List<string>> M3)
        {
            List<List<string>> ret = new List<List<string>>();
            int length = maximumOf3matrices(M1, M2, M3);

            for (int i = 0; i < length; i++) {
                List<string> tmp = new List<string>();
                if (M1.Count <= i) { tmp.AddRange(fillZero(M1[0].Count)); } //M1のインデックスが範囲外に出たら0埋め    
                else { tmp.AddRange(M1[i]); }


                if (M2.Count <= i) { tmp.AddRange(fillZero(M2[0].Count)); } //M2のインデックスが範囲外に出たら0埋め    
                else { tmp.AddRange(M2[i]); }

                if (M3.Count <= i) { tmp.AddRange(fillZero(M3[0].Count)); } //M3のインデックスが範囲外に出たら0埋め    
                else { tmp.AddRange(M3[i]); }

                ret.Add(tmp);
            }

            return ret;
        }

        public List<string> fillZero(int n)
        {
            List<string> ret = new List<string>();
            for (int i = 0; i < n; i++) {
                ret.Add("0");
            }
            return ret;
        }
        /// <summary>
        /// Names numbered from num up to n - 1: ("R", 1, 4) gives R1, R2 and R3; empty when num is
        /// at least n.
        /// </summary>
        public List<string> fillString(string prefix, int num, int n)
        {
            List<string> ret = new List<string>();
            for (int i = num; i < n; i++) {
                ret.Add(prefix + i);
            }
            return ret;
        }



        /// <summary>
        /// Compares row counts only.
        /// </summary>
        public int maximumOf3matrices(List<List<string>> M1, List<List<string>> M2, List<List<string>> M3)
        {
            int tmp = System.Math.Max(M1.Count, M2.Count);
            return System.Math.Max(tmp, M3.Count);
        }

        public List<List<string>> Getridof(List<List<string>> matrix,int remove_index)
        {
            // Row remove_index is removed from the list returned by DeepCopyUtils.DeepCopy; it
            // must be a valid row index.
            List<List<string>> ret = (List<List<string>>)(DeepCopyUtils.DeepCopy(matrix));
            ret.RemoveAt(remove_index);
            return ret;
        }

        /// <summary>
        /// Despite the parameter names, this takes columns: from_row is the first column and to_row
        /// is the count, so (2, 3) gives columns 2, 3 and 4 of every row.
        /// </summary>
        public List<List<string>> ExtractFromMatrix(List<List<string>> matrix, int from_row, int to_row)
        {
            List<List<string>> ret = new  List<List<string>>();
            for (int i = 0; i < matrix.Count;i++){
                List<string> col = new List<string>();
                for (int j = from_row; j < from_row + to_row;j++){
                    col.Add(matrix[i][j]);
                }
                ret.Add(col);
            }
            return ret;
        }


        /// <summary>
        /// Keeps the first entry for each node_name and preserves order; later entries with a name
        /// already kept are skipped.
        /// </summary>
        public List<_node_indexer> already_substituted_node(List<_node_indexer> _node_list)
        {
            List<_node_indexer> ret = new List<_node_indexer>();
            bool flagged = false;
            foreach (var node in _node_list) {
                foreach (var element in ret) {
                    if (element.node_name == node.node_name) {
                        flagged = true;
                    }
                }

                if (flagged) {
                    flagged = false;
                }
                else {
                    ret.Add(node);
                }
            }

            return ret;
        }


        #region 機能はしてる 右辺に抵抗があるときは無理
        /// <summary>
        /// For each start index from 0 up to R_List.Count - 2, finds a row with a single non-"0"
        /// entry. If both its row name and column name start with "v_", it writes 並列 to the
        /// console, otherwise 直列; nothing is returned or changed.
        /// </summary>
        public void Find_Series_Parallel_Connection(List<List<string>> KMatrix, List<string> Row, List<string> Column, List<string> R_List, List<SymbolValue> Coeff_List, List<SymbolValue> Stack)
        {

            for (int i = 0; i < R_List.Count - 1; i++) {
                int[] ret = Find_Single_Flagged_Row(KMatrix, Row, Column, R_List, i);
                if (ret[0] != -1 && ret[1] != -1) {
                    if (Row[ret[0]].Substring(0, 2) == Column[ret[1]].Substring(0, 2) &&
                            Column[ret[1]].Substring(0, 2) == "v_") {
                        Console.WriteLine("並列");
                    }
                    else {
                        Console.WriteLine("直列");
                    }
                }
            }
        }

        /// <summary>
        /// Entries are compared as text, so "0.0" counts as non-zero; an empty list gives true.
        /// </summary>
        public bool IsAllZero(List<string> a)
        {
            foreach (var element in a){
                if (element != "0") { return false; }
            }

            return true;
        }

        /// <summary>
        /// Returns the position of the only non-"0" entry in the first row from start on that has
        /// exactly one, or {-1,-1} when no row has, so callers check both fields.
        /// </summary>
        public int[] Find_Single_Flagged_Row(List<List<string>> mat, List<string> Row, List<string> Column, List<string> R_List, int start)
        {

            // ret is overwritten by every non-"0" entry, even in rows holding several, but is
            // returned only when the row count is exactly one; otherwise a fresh {-1,-1} is
            // returned.
            int[] ret = new int[2] { -1, -1 };

            for (int i = start; i < mat.Count; i++) {
                int flag = 0;

                for (int j = 0; j < mat[i].Count; j++) {
                    if (mat[i][j] != "0")//0じゃないとき
                    {
                        flag++;
                        ret[0] = i;
                        ret[1] = j;
                    }
                }

                if (flag == 1) {
                    return ret;
                }
            }
            return new int[2] { -1, -1 };
        }

        /// <summary>
        /// r_c holds a row index and a column index; the result is true only when both the row name
        /// and the column name are in R_List.
        /// </summary>
        public bool Is_this_R(List<string> Row, List<string> Column, int[] r_c, List<string> R_List)
        {
            return (findXInList(Row[r_c[0]], Column[r_c[1]], R_List));
        }

        /// <summary>
        /// Because of the else-if, an entry equal to x never sets flag_y, so when x and y are the
        /// same string the result is false.
        /// </summary>
        public bool findXInList(string x, string y, List<string> R_List)
        {
            bool flag_x = false;
            bool flag_y = false;
            for (int i = 0; i < R_List.Count; i++) {
                if (R_List[i] == x) {
                    flag_x = true;
                }
                else if (R_List[i] == y) {
                    flag_y = true;
                }
            }
            if (flag_x) {
                return flag_y;
            }

            return false;
        }
        #endregion



        /// <summary>
        /// Any value of zero or below gives "-"; a positive value gives "+", or "" when
        /// plusomission is set.
        /// </summary>
        public string signTostr(int i,bool plusomission = false)
        {
            if(i <= 0){
                return "-";
            }else if (!plusomission){
                return "+";
            }

            return "";
        }

        /// <summary>
        /// Optimizes the node list.
        /// </summary>
        public void optimaize_node_list(List<_node_indexer> ni)
        {
            // Names from ni come first in their given order, then the rest of node_element_List in
            // its old order. For nodes [n1, n2, n3] and ni naming n3, the result is [n3, n1, n2].
            List<string> mt = new List<string>();

            for(int i = 0;i < ni.Count;i++){
                mt.Add(ni[i].node_name);
            }
            for(int i = 0;i < node_element_List.Count;i++){
                if(!nameInlist (mt,node_element_List[i])){
                    mt.Add(node_element_List [i]);
                }
            }

            // node_element_List now refers to a new list, so references held to the old list no
            // longer follow it.
            node_element_List = mt;
        }

        /// <summary>
        /// Clear this instance.
        /// </summary>
        public void AllClear()
        {
            // eq_Substitute_List, rA, rB and coef_index are left as they are.
            eq_PD_List.Clear();
            eq_KCL_List.Clear();
            vs_current_indexer.Clear();
            node_element_List.Clear();
            eq_LAW_List.Clear();
            R_indexer.Clear();
        }




        /// <summary>
        /// Returns the PD equations as text.
        /// </summary>
        /// <returns>The string.</returns>
        public string ToString(string space = "")
        {
            // One eqLine per line, in the order the PD equations were added.
            StringBuilder sb = new StringBuilder();

            foreach (var element in eq_PD_List) {
                sb.AppendLine(element.ToString(space));
            }

            return sb.ToString();
        }

        public string ToString(List<eqLine> eq, string space = "")
        {
            StringBuilder sb = new StringBuilder();

            foreach (var element in eq) {
                sb.AppendLine(element.ToString(space));
            }

            return sb.ToString();
        }


        /// <summary>
        /// With space_optimize, every cell is padded to the longest entry in the whole matrix plus
        /// three: if the longest is "R1*R2" (5), each cell is 8 wide. Without it, entries are
        /// separated by a single space.
        /// </summary>
        public string ToString(List<List<string>> matrix,bool space_optimize = true)
        {
            StringBuilder sb = new StringBuilder();
            string default_space = " ";
            int max_length = 0;

            //maxを探す
            if (space_optimize) {
                foreach (var row in matrix)
                {
                    foreach (var element in row)
                    {
                        max_length = System.Math.Max(max_length, element.Length);
                    }
                }
                max_length += 3;
            }

            foreach (var row in matrix) {
                foreach (var element in row) {
                    if (space_optimize) {
                        sb.Append(element + make_space(max_length - element.Length));
                    }
                    else { 
                        sb.Append(element + default_space);
                    }
                }
                sb.AppendLine("");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes each row as three text lines: numerators, a dash bar and denominators, followed
        /// by a blank line.
        /// </summary>
        public string ToString(List<List<string>> matrix, bool space_optimize,bool d2dform)
        {

            StringBuilder sb = new StringBuilder();
            string default_space = " ";
            int max_length = 0;

            //maxを探す
            if (space_optimize) {
                //2で割ったときの余りが合ってもなくても成り立つようにしている。
                foreach (var row in matrix) {
                    foreach (var element in row) {
                        max_length = System.Math.Max(max_length, element.Length);
                    }
                }
                max_length += 3;
            }

            foreach (var row in matrix) {
                frac builder = new frac();
                foreach (var element in row) {
                    //分数の処理
                    var c = element.Replace(" ", "");
                    // An entry splitting into exactly two parts around "/" is drawn as a fraction;
                    // anything else sits on the bar line, and an empty entry yields no parts and
                    // throws on token[0] below.
                    var token = c.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);

                    //一行を分割して考えたときに
                    if (token.Count() == 1 || token.Count() > 2) {
                        // Non-fractions advance all three lines by max_length, so columns stay
                        // aligned.
                        builder.hline = builder.hline + c + make_space(max_length - c.Length);
                        builder.den += make_space(max_length);
                        builder.num += make_space(c.Length + (max_length - c.Length));

                    }
                    else {
                        // For "1/R1" with max_length 7, c is 4: the numerator line gets "1" plus 6
                        // spaces, the denominator "R2"-style "R1" plus 5 spaces, and the bar
                        // "----" plus 3 spaces, so each line advances by 7.
                        builder.num = builder.num + token[0] + make_space(max_length - c.Length + token[1].Count() + 1);   
                        builder.den = builder.den + token[1] + make_space(max_length - c.Length + token[0].Count() + 1);
                        builder.hline = builder.hline + make_string("-", c.Length) + make_space(max_length - c.Length);

                    }
                }

                //無駄な場所に括弧だとか分母が入るのを阻止する
                if (builder.den.Replace(" ", "") == "") {
                    sb.AppendLine("");
                    sb.AppendLine(builder.hline + default_space);
                    sb.AppendLine("");
                }
                else{

                    sb.AppendLine(builder.num + default_space);
                    sb.AppendLine(builder.hline + default_space);
                    sb.AppendLine(builder.den + default_space);
                    sb.AppendLine("");
                }

            }

            return sb.ToString();
        }

        /// <summary>
        /// Any length of zero or below gives an empty string, which is what ToString uses when
        /// space_optimize is false.
        /// </summary>
        string make_space(int length)
        {
        
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < length; i++) {
                builder.Append(" ");
            }
            return builder.ToString();
        }

        string make_string(string s,int length)
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < length; i++) {
                builder.Append(s);
            }
            return builder.ToString();
        }

        public string ToString(List<string> matrix)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var element in matrix) {
                sb.AppendLine(element);
            }

            return sb.ToString();
        }





        /// <summary>
        /// Builds one row per entry of _Z that names an L voltage, a C current or an E voltage;
        /// entries matching none get no row, so the result can have fewer rows than _Z.
        /// </summary>
        public List<List<string>> make_CoefMatrix_of_Z(List<string> _L, List<string> _C, List<string> _E, List<string> _Z)
        {
            List<List<string>> ret = new List<List<string>>();

            //Zを要素ごとに回していく
            for (int i = 0; i < _Z.Count; i++) {
                List<string> _tmp = new List<string>();
                // Replace strips every "v_" in the name, not only a leading one; the row has the
                // name at column i and "0" elsewhere, _Z.Count entries wide.
                if (nameInlist(_L, _Z[i].Replace("v_", ""))) {
                    if (i != 0) {
                        _tmp.AddRange(fillZero(i));
                    }

                    _tmp.Add(_Z[i].Replace("v_", ""));

                    if (i < _Z.Count) {
                        _tmp.AddRange(fillZero(_Z.Count - i - 1));
                    }

                    ret.Add(_tmp);
                }
                else if (nameInlist(_C, _Z[i].Replace("i_", ""))) {
                    if (i != 0) {
                        _tmp.AddRange(fillZero(i));
                    }

                    _tmp.Add(_Z[i].Replace("i_", ""));

                    if (i < _Z.Count) {
                        _tmp.AddRange(fillZero(_Z.Count - i - 1));
                    }

                    ret.Add(_tmp);
                }
                else if (nameInlist(_E, _Z[i].Replace("v_", ""))) {
                    // The E block starts after _C.Count + _L.Count zero columns, so E entries of
                    // _Z must come after all L and C entries for the index arithmetic to hold.
                    _tmp.AddRange(fillZero(_C.Count + _L.Count));
                    List<string> _tmp_M = new List<string>();
                    for (int j = 0; j < _E.Count; j++) {
                        // With L=[L1], C=[C1], E=[E1,E2] and _Z=[v_L1, i_C1, v_E1, v_E2], row 2 is
                        // [0, 0, E1, M12] and row 3 is [0, 0, M21, E2].
                        if (j == i - _C.Count - _L.Count) {
                            _tmp_M.Add("E" + (j + 1));
                        }
                        else {
                            _tmp_M.Add("M" + (i - _C.Count - _L.Count + 1) + (j + 1));
                        }
                    }
                    _tmp.AddRange(_tmp_M);
                    ret.Add(_tmp);
                }
            }
            return ret;
        }



        /// <summary>
        /// Returns every term name found, and as overlaps the names already seen before.
        /// </summary>
        public eqLine_info analysis_eqLine(List<eqLine> _eq)
        {
            // term_name gets every occurrence, repeats included, left before right in each
            // equation. A name is added to overlap_term_name each time it reappears, so a name
            // seen three times is listed there twice.
            List<string> termname_store = new List<string>();
            List<string> overlap_name_store = new List<string>();
            for (int i = 0; i < _eq.Count; i++) {
                for (int j = 0; j < _eq[i].left.Count; j++) {
                    if (nameInlist(termname_store, _eq[i].left[j].element)) {
                        overlap_name_store.Add(_eq[i].left[j].element);
                    }
                    termname_store.Add(_eq[i].left[j].element);
                }

                for (int j = 0; j < _eq[i].right.Count; j++) {
                    if (nameInlist(termname_store, _eq[i].right[j].element)) {
                        overlap_name_store.Add(_eq[i].right[j].element);
                    }
                    termname_store.Add(_eq[i].right[j].element);
                }
            }

            return new eqLine_info() { term_name = termname_store, overlap_term_name = overlap_name_store };
        }

        /// <summary>
        /// Single-equation form of the method above, with the same repeat rules.
        /// </summary>
        public eqLine_info analysis_eqLine(eqLine _eq)
        {
            List<string> termname_store = new List<string>();
            List<string> overlap_name_store = new List<string>();

            for (int j = 0; j < _eq.left.Count; j++) {
                if (nameInlist(termname_store, _eq.left[j].element)) {
                    overlap_name_store.Add(_eq.left[j].element);
                }
                termname_store.Add(_eq.left[j].element);
            }

            for (int j = 0; j < _eq.right.Count; j++) {
                if (nameInlist(termname_store, _eq.right[j].element)) {
                    overlap_name_store.Add(_eq.right[j].element);
                }
                termname_store.Add(_eq.right[j].element);
            }

            return new eqLine_info() { term_name = termname_store, overlap_term_name = overlap_name_store };
        }

        /// <summary>
        /// Pads with "0" on the left up to length; ("101", 5) gives "00101", and a string already
        /// that long or longer comes back unchanged.
        /// </summary>
        public static string FillStr_From_Left(string t, int length)
        {
            StringBuilder builder = new StringBuilder();

            for (int i = 0; i < length - t.Count(); i++) {
                builder.Append("0");
            }

            builder.Append(t);

            return builder.ToString();
        }

        /// <summary>
        /// One entry per character of bin: '0' gives a voltage name and anything else a current
        /// name. ("01", [R1, R2]) gives v_R1 and i_R2; R_List needs at least bin.Length entries.
        /// </summary>
        public List<string> R_vari_list(string bin, List<string> R_List, string delimiter = "_")
        {
            List<string> ret = new List<string>();
            for (int j = 0; j < bin.Count(); j++) {
                if (bin[j] == '0') {
                    ret.Add("v" + delimiter + R_List[j]);
                }
                else {
                    ret.Add("i" + delimiter + R_List[j]);
                }
            }
            return ret;
        }

    }
}

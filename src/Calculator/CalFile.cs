/*
 * Reads a circuit description into per-kind element lists, node lists and equation strings, and
 * builds a coefficient matrix from them. FileRead parses a text file split into sections by
 * star-marked header lines, then hands the raw matrix rows and symbols to UpdateMatrix, which
 * drops derivative columns and derivative rows. SPICE_FileRead parses element lines and writes the
 * potential, KVL and KCL equations itself. It registers each element terminal through RegNodeList,
 * then calls SU.coefMatrix, IncidentMatrix and Build_Map_FSharp_Std. The public lists are appended
 * to, not reset, by a read, so AllClear must run between reads; a second SPICE read without it
 * throws on duplicate dictionary keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using Wasabi;

namespace Calculator
{
    public class CalFile
    {
        /// <summary>
        /// Tree node built by refNode: side holds the element name leading to this node ("Root" for
        /// the start), node_name the circuit node reached.
        /// </summary>
        public class S_Node
        {
            public List<S_Node> Children = new List<S_Node>();
            public string node_name = "";
            public string side = "";
            public bool isVisited = false;
            public S_Node(string _side, string _node_name)
            {
                side = _side;
                node_name = _node_name;
            }
        }

        /// <summary>
        /// One circuit node and every element terminal attached to it, in the order the elements
        /// were read.
        /// </summary>
        public class CF_Node_List
        {
            public string node_name {get;set;}
            public List<CF_Terminal_List> element = new List<CF_Terminal_List>();

            /// <summary>
            /// Linear search; returns the index of the first node with this name, or -1 when there
            /// is none.
            /// </summary>
            public static int findNodeName(List<CF_Node_List> t, string name)
            {
                for(int i = 0; i < t.Count; i++)
                {
                    if (t[i].node_name == name)
                        return i;
                }

                return -1;
            }
        }

        /// <summary>
        /// One element connection to a node; terminal is 0 for the element's first listed node and
        /// 1 for its second, as RegNodeList is called from SPICE_FileRead.
        /// </summary>
        public class CF_Terminal_List
        {
            public string element_name { get; set; }
            public int terminal { get; set; }
            public bool isVisited { get; set; }

            public CF_Terminal_List()
            {
                isVisited = false;
            }
        }

        /// <summary>
        /// The two node names an element connects (term[0] first, term[1] second) and the element's
        /// kind.
        /// </summary>
        public class terminal_components
        {
            public enum Components { Voltage_Src, Current_Src, Indutor, Capacitor, Resistor };
            public string[] term;
            public Components type;

            public terminal_components(string node1, string node2, Components c)
            {
                term = new string[2];

                term[0] = node1;
                term[1] = node2;

                type = c;
            }
        }

        /// <summary>
        /// Node names in order of first appearance in a SPICE file, or as listed under NODE_LIST in
        /// FileRead.
        /// </summary>
        public List<string> Node_List = new List<string>();
        public List<string> GND_List = new List<string>();
        public List<string> R_List = new List<string>();
        public List<string> L_List = new List<string>();
        public List<string> C_List = new List<string>();
        public List<string> V_List = new List<string>();
        public List<string> I_List = new List<string>();
        public List<string> E_List = new List<string>();
        /// <summary>
        /// Every element name in file order; unlike the per-kind lists it is never sorted, so it
        /// fixes the column order of the incidence matrix and the name maps.
        /// </summary>
        public List<string> All_Ele_List = new List<string>();
        /// <summary>
        /// Filled by RegNodeList; node_map gives each node name's index in this list.
        /// </summary>
        public List<CF_Node_List> node = new List<CF_Node_List>();
        public Dictionary<string, int> node_map = new Dictionary<string, int>();
        /// <summary>
        /// Element name to its terminals; names must be unique because Dictionary.Add throws on a
        /// repeated key.
        /// </summary>
        public Dictionary<string, terminal_components> NetList = new Dictionary<string, terminal_components>();

        public List<string> eq_Potential_Def = new List<string>();
        public List<string> eq_KVL_LAW = new List<string>();
        public List<string> eq_KCL = new List<string>();
        /// <summary>
        /// Raw matrix row indices of KVL equations that contain derivatives; UpdateMatrix leaves
        /// these rows out.
        /// </summary>
        public List<int> Except_Dline = new List<int>();

        public List<List<string>> Matrix_A = new List<List<string>>();
        public List<List<string>> Matrix_A_RowFull = new List<List<string>>();
        //SymbolList
        public List<string> Symbol_List = new List<string>();
        /// <summary>
        /// Two-way maps between underscore names and the same names without the underscore, e.g.
        /// v_R1 and vR1.
        /// </summary>
        public Dictionary<string, string> Std_FSharp = new Dictionary<string, string>();
        public Dictionary<string, string> FSharp_Std = new Dictionary<string, string>();
        /// <summary>
        /// Mathematica incidence-graph text produced by IncidentMatrix during SPICE_FileRead.
        /// </summary>
        public string inc_mathematica = "";
        public int node_end_index;
        
        public CalFile() { }

        /// <summary>
        /// Pairs each underscore name with its plain form: element R1 gives v_R1&lt;-&gt;vR1 and
        /// i_R1&lt;-&gt;iR1, node n1 gives only v_n1&lt;-&gt;vn1. Both lists come from the same
        /// loop, so equal indices match; a node and an element with the same name give the same key
        /// and Add throws.
        /// </summary>
        void Build_Map_FSharp_Std()
        {
            Std_FSharp.Clear();
            FSharp_Std.Clear();

            List<string> vip = VI_from_ElementName(All_Ele_List);            
            List<string> vi = VI_from_ElementName(All_Ele_List, "", true);


            // vi holds two entries per element (v then i), so this loop covers both.
            for (int i = 0; i < vi.Count; i++)
            {
                Std_FSharp.Add(vip[i], vi[i]);
                FSharp_Std.Add(vi[i], vip[i]);
            }

            List<string> vp = VI_from_ElementName(Node_List, "_", false);
            List<string> v = VI_from_ElementName(Node_List, "", false);
            for (int i = 0; i < Node_List.Count; i++)
            {
                Std_FSharp.Add(vp[i], v[i]);
                FSharp_Std.Add(v[i], vp[i]);
            }

        }


        /// <summary>
        /// For each name adds "v"+delimiter+name and, when both is set, "i"+delimiter+name right
        /// after it, giving an interleaved list such as [v_R1, i_R1, v_C1, i_C1].
        /// </summary>
        List<string> VI_from_ElementName(List<string> ElementName, string delimiter = "_", bool both = true)
        {
            List<string> Result = new List<string>();

            for (int i = 0; i < ElementName.Count; i++)
            {
                Result.Add("v" + delimiter + ElementName[i]); //v or v_

                if(both)
                    Result.Add("i" + delimiter + ElementName[i]); //i or i_
            }
            return Result;
        }
       /// <summary>
       /// Each section is found by a header line containing '*' and a keyword, and its non-empty
       /// lines are collected until the next header. If a header is missing, start keeps its
       /// earlier value and the next section is read from there.
       /// </summary>
       public void FileRead(string path)
        {
            string[] ln = System.IO.File.ReadAllLines(path); //파일 내용을 입력한다.
            int i = 0;
            int start = 0;


            for (i = 0; i < ln.Count(); i++)
            {
                if (ln[i].IndexOf('*') != -1 && ln[i].IndexOf("Potential") != -1)
                {
                    start = (i + 1);
                    break;
                }
            }
            // Collects potential-definition lines until the KVL_LAW header.
            for (i = start; i < ln.Count(); i++)   //키르히호프 포텐셜
            {
                if (ln[i].IndexOf('*') != -1 && ln[i].IndexOf("KVL_LAW") != -1)
                {
                    start = (i + 1);
                    break;
                }
                if (ln[i] != "") eq_Potential_Def.Add(ln[i]);
            }


            for (i = start; i < ln.Count(); i++)   //키르히호프 KVL
            {
                if (ln[i].IndexOf('*') != -1 && ln[i].IndexOf("KCL") != -1)
                {
                    start = (i + 1);
                    break;
                }
                if (ln[i] != "") eq_KVL_LAW.Add(ln[i]);
            }


            for (i = start; i < ln.Count(); i++)   //키르히호프 KCL
            {
                if (ln[i].IndexOf('*') != -1 && ln[i].IndexOf("Other_RESULT") != -1)
                {
                    start = (i + 1);
                    break;
                }
                if (ln[i] != "") eq_KCL.Add(ln[i]);
            }

            // The node section search restarts from the top, so its position does not depend on
            // the equation sections.
            for (i = 0; i < ln.Count(); i++)   //구간 찾기
            {
                if (ln[i].IndexOf('*') != -1 && ln[i].IndexOf("NODE_LIST") != -1)
                {
                    start = (i + 1);
                    break;
                }
            }
            for (i = start; i < ln.Count(); i++)   //구간 찾기
            {
                if (ln[i].IndexOf('*') != -1 && ln[i].IndexOf("Element") != -1)
                {
                    start = (i + 1);
                    break;
                }
                if (ln[i] != "") Node_List.Add(ln[i]);
            }


            string[] line;
            // Element lines have the form "name,kind", e.g. "R1,R" adds R1 to R_List; unknown
            // kinds are ignored, and a line without a comma throws on line[1]. The loop stops at
            // any line containing Raw_SYMBOL, starred or not.
            for (i = start; i < ln.Count(); i++)   //구간 찾기
            {
                if (ln[i].IndexOf("Raw_SYMBOL") != -1)
                {
                    start = (i + 1);
                    break;
                }
                if (ln[i] != "")
                {
                    line = ln[i].Split(',');

                    switch (line[1])
                    {
                        case "R":
                            R_List.Add(line[0]);
                            break;

                        case "L":
                            L_List.Add(line[0]);
                            break;

                        case "C":
                            C_List.Add(line[0]);
                            break;

                        case "V":
                            V_List.Add(line[0]);
                            break;
                        case "E":
                            E_List.Add(line[0]);
                            break;
                        case "I":
                            I_List.Add(line[0]);
                            break;
                    }
                }
            }

            //순서 정렬,정렬을 안해도 순서는 대충 이렇긴 한데 혹시 모르니 정렬을 해놓는게 더 안전할 것 같다
            E_List.Sort();
            // Default string sort, so "R10" comes before "R2"; the order no longer depends on file
            // order.
            R_List.Sort();
            C_List.Sort();
            L_List.Sort();
            V_List.Sort();
            I_List.Sort();

            // This local builder hides the Symbol_List field; the field is refilled later by
            // UpdateMatrix.
            StringBuilder Symbol_List = new StringBuilder();


            for (int j = 0; j < eq_KVL_LAW.Count; j++)
            {
                if ((eq_KVL_LAW[j].IndexOf("di_") != -1 || eq_KVL_LAW[j].IndexOf("dv_") != -1))
                {
                    Except_Dline.Add(j + eq_Potential_Def.Count);
                }
            }


            // Symbol lines run until the exact line "****RAW_MAT****"; the empty check comes first
            // so ln[i][0] is never read on an empty line.
            for (i = start; i < ln.Count(); i++)   //구간 찾기
            {
                if (ln[i] == "****RAW_MAT****")
                {
                    start = (i + 1);
                    break;
                }
                if (ln[i] != "" && ln[i][0] != '*')
                {
                    // Each symbol line becomes comma-separated text with brackets removed, e.g.
                    // "[v_R1, i_R1]" gives "v_R1, i_R1,"; the split below drops the spaces.
                    Symbol_List.Append(ln[i].Replace("[", "").Replace("]", "") + ",");
                }
            }

            StringBuilder Matrix_A_lines = new StringBuilder();
            // Every remaining non-empty, non-starred line is one matrix row; ';' separates rows
            // until the split below.
            for (i = start; i < ln.Count(); i++)   //구간 찾기
            {
                if (ln[i] != "" && ln[i][0] != '*')
                {
                    Matrix_A_lines.Append(ln[i] + ";");
                }
            }

            string[] Matrix_A = Matrix_A_lines.ToString().Replace("[", "").Replace("]", "").Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            // Splitting on both commas and spaces, with empties removed, leaves bare symbol names.
            string[] symbol = Symbol_List.ToString().Replace("[", "").Replace("]", "").Split(new char[] { ',', ' ' }, StringSplitOptions.RemoveEmptyEntries);


            // UpdateMatrix clears and refills the Matrix_A and Symbol_List fields.
            UpdateMatrix(Matrix_A, symbol);
            Console.Write("end");
        }

        /// <summary>
        /// Each line reads "name node1 node2 ..." with the kind taken from its first letter; lines
        /// that are blank or start with '.' or '*' are skipped. A line with fewer than three fields
        /// throws.
        /// </summary>
        public void SPICE_FileRead(string Path)
        {
            int i;


            string[] ln = System.IO.File.ReadAllLines(Path);
            // Resistor equations and derivative equations are kept apart so eq_KVL_LAW holds
            // resistors first and only resistor equations reach the matrix.
            List<string> eq_kvl_law= new List<string>();
            List<string> eq_di_dv = new List<string>();

            foreach (string str in ln)
            {
                if (string.IsNullOrWhiteSpace(str) || str[0] == '.' || str[0] == '*') continue;



                string[] a_line = str.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);



                switch (str[0])
                {
                    case 'R':
                        // The value field is ignored; "R1 n1 n2 1k" gives "v_R1 - R1*i_R1 = 0",
                        // with the element name as the symbolic resistance.
                        eq_kvl_law.Add(string.Format("v_{0} - {0}*i_{0} = 0", a_line[0]));
                        R_List.Add(a_line[0]);
                        All_Ele_List.Add(a_line[0]);
                        NetList.Add(a_line[0], new terminal_components(a_line[1], a_line[2], terminal_components.Components.Resistor));
                        break;

                    case 'L':
                        // Inductor law v = L·di, with di_ as the derivative symbol.
                        eq_di_dv.Add(string.Format("v_{0} - {0}*di_{0} = 0", a_line[0]));
                        L_List.Add(a_line[0]);
                        All_Ele_List.Add(a_line[0]);
                        NetList.Add(a_line[0], new terminal_components(a_line[1], a_line[2], terminal_components.Components.Indutor));
                        break;
                    case 'C':
                        // Capacitor law i = C·dv, with dv_ as the derivative symbol.
                        eq_di_dv.Add(string.Format("i_{0} - {0}*dv_{0} = 0", a_line[0]));
                        C_List.Add(a_line[0]);
                        All_Ele_List.Add(a_line[0]);
                        NetList.Add(a_line[0], new terminal_components(a_line[1], a_line[2], terminal_components.Components.Capacitor));
                        break;
                    case 'V':
                        V_List.Add(a_line[0]);
                        All_Ele_List.Add(a_line[0]);
                        NetList.Add(a_line[0], new terminal_components(a_line[1], a_line[2], terminal_components.Components.Voltage_Src));
                        break;
                    case 'E':
                        E_List.Add(a_line[0]);
                        All_Ele_List.Add(a_line[0]);
                        // E elements get the Indutor kind, and a text line in place of an equation
                        // goes into the derivative list.
                        NetList.Add(a_line[0], new terminal_components(a_line[1], a_line[2], terminal_components.Components.Indutor));
                        eq_di_dv.Add("Transformers exist. Please add diffrential equations of them by your self here.");
                        break;
                    case 'I':
                        I_List.Add(a_line[0]);
                        All_Ele_List.Add(a_line[0]);
                        NetList.Add(a_line[0], new terminal_components(a_line[1], a_line[2], terminal_components.Components.Current_Src));
                        break;
                }

                // Reached for every line, including unrecognised first letters, which still get
                // symbols, a potential equation and node entries but no kind list or NetList
                // entry.
                Symbol_List.Add("v_" + a_line[0]);
                Symbol_List.Add("i_" + a_line[0]);

                //포텐셜, 노드에 포함되는지 체크까지
                eq_Potential_Def.Add(string.Format("v_{0} - v_{1} + v_{2} = 0", a_line[0], a_line[1], a_line[2]));
                // First node is terminal 0 and second is terminal 1; the potential equation above,
                // e.g. "v_R1 - v_n1 + v_n2 = 0", makes the element voltage node1 minus node2.
                RegNodeList(node, a_line[1], a_line[0], 0);
                RegNodeList(node, a_line[2], a_line[0], 1);
            }

            //순서 정렬,정렬을 안해도 순서는 대충 이렇긴 한데 혹시 모르니 정렬을 해놓는게 더 안전할 것 같다
            E_List.Sort();
            R_List.Sort();
            C_List.Sort();
            L_List.Sort();
            V_List.Sort();
            I_List.Sort();

            // eq_KVL_LAW keeps the derivative equations, but the matrix below uses only the local
            // resistor list.
            eq_KVL_LAW.AddRange(eq_kvl_law);
            eq_KVL_LAW.AddRange(eq_di_dv);

            //v_node-xx~
            for (i = 0; i < Node_List.Count; i++)
                Symbol_List.Add("v_" + Node_List[i]);

            // 키르히포프 KCL
            foreach (var a in node)
            {
                // Terminal 0 currents are subtracted and terminal 1 currents added: n1 with R1
                // (terminal 0) and C1 (terminal 1) gives " - i_R1  + i_C1  = 0".
                StringBuilder sb = new StringBuilder();
                foreach (var b in a.element)
                {
                    if(b.terminal==0)
                        sb.AppendFormat(" - i_{0} ", b.element_name);
                    else
                        sb.AppendFormat(" + i_{0} ", b.element_name);
                }
                sb.Append(" = 0");
                eq_KCL.Add(sb.ToString());
            }

            // Matrix rows come in this order: potential, KCL, resistor KVL; columns follow
            // Symbol_List, with element v/i pairs first and node potentials last.
            List<string> sum = new List<string>();
            sum.AddRange(eq_Potential_Def);
            sum.AddRange(eq_KCL);
            sum.AddRange(eq_kvl_law);


            Matrix_A = SU.coefMatrix(sum, Symbol_List);
            // One incidence column per element in file order.
            inc_mathematica = IncidentMatrix(node, All_Ele_List);
            Build_Map_FSharp_Std();

        }


        /// <summary>
        /// One row per node and one column per symbol: 1 when the element's terminal 0 is on the
        /// node, -1 for terminal 1, 0 otherwise. The first match wins, so an element with both ends
        /// on one node gets 1. Vertex labels are 1-based, e.g. 1-&gt;"n1". An empty node list
        /// leaves ra empty, and Remove then throws.
        /// </summary>
        public string IncidentMatrix(List<CF_Node_List> node,List<string> symbol)
        {
            List<List<string>> matrix = new List<List<string>>();
            StringBuilder ra = new StringBuilder();
            int j = 0;
            List<string> name = new List<string>();
            foreach (var a in node)
            {
                j++;
                List<string> row = new List<string>();
                foreach (var str in symbol)
                {
                    string c = "0";
                    for (int i = 0; i < a.element.Count; i++)
                    {
                        if (str == a.element[i].element_name)
                        {
                            if (a.element[i].terminal == 0)
                            {
                                c = "1";
                                break;
                            }
                            else
                            {
                                c = "-1";
                                break;
                            }

                        }
                    }

                    row.Add(c);
                }
                ra.Append(j.ToString() + "->\"" + a.node_name + "\",");
                matrix.Add(row);
                name.Add(a.node_name);
            }

            // Drops the trailing comma after the last vertex label.
            ra.Remove(ra.Length - 1, 1);
            return string.Format("IncidenceGraph[{0}, VertexLabels-> {{{1}}}]",
                Utility.Mathematica_MatrixForm(matrix, true), ra.ToString()) + "\r\n" + Utility.Mathematica_MatrixForm_Header(matrix, name, symbol);
        }

        /// <summary>
        /// The first time a name is seen it creates the node, appends it to Node_List and stores
        /// its index in node_map; later terminals on the same node are appended to it.
        /// </summary>
        void RegNodeList(List<CF_Node_List> node, string _node_name, string _element_name, int _terminal)
        {
            var a = CF_Node_List.findNodeName(node, _node_name);
            if (a == -1)
            {
                Node_List.Add(_node_name);
                node.Add(new CF_Node_List() { node_name = _node_name, element = new List<CF_Terminal_List>() });
                (node[node.Count - 1].element).Add(new CF_Terminal_List() { terminal = _terminal, element_name = _element_name });
                node_map.Add(_node_name, node.Count - 1);
            }
            else
            {
                (node[a].element).Add(new CF_Terminal_List() { terminal = _terminal, element_name = _element_name });
            }
        }


        /// <summary>
        /// Rows listed in Except_Dline are skipped, and in kept rows every column whose symbol
        /// starts with 'd' is dropped. Symbol_List is rebuilt with the same filter so columns stay
        /// aligned: symbols [v_R1, dv_C1, i_R1] and row "1,0,2" give ["1","2"]. Entries are not
        /// trimmed, and a row longer than the symbol list throws.
        /// </summary>
        void UpdateMatrix(string[] raw_mat, string[] raw_symbol)
        {
            Matrix_A.Clear();
            Symbol_List.Clear();


            for (int i = 0; i < raw_mat.Count(); i++)
            {
                List<string> a = new List<string>();
                string[] b = raw_mat[i].Split(',');
                if (Except_Dline.IndexOf(i) == -1)
                {
                    for (int j = 0; j < b.Count(); j++)
                    {
                        if (raw_symbol[j][0] != 'd')
                            a.Add(b[j]);
                    }
                    Matrix_A.Add(a);
                }
            }

            for (int i = 0; i < raw_symbol.Count(); i++)
            {
                if (raw_symbol[i][0] != 'd')
                    Symbol_List.Add(raw_symbol[i]);
            }
        }

        /// <summary>
        /// Every list that reading a file fills is cleared; GND_List and the matrices, which a read
        /// replaces, are kept.
        /// </summary>
        public void AllClear()
        {
            Node_List.Clear();
            R_List.Clear();
            L_List.Clear();
            C_List.Clear();
            V_List.Clear();
            E_List.Clear();
            I_List.Clear();
            All_Ele_List.Clear();
            node.Clear();
            node_map.Clear();
            NetList.Clear();
            Symbol_List.Clear();
            Except_Dline.Clear();


            eq_Potential_Def.Clear();
            eq_KVL_LAW.Clear();
            eq_KCL.Clear();

            node_end_index = 0;

        }
        /// <summary>
        /// Removes the node's potential from the potential equations; "+v_" and "-v_" forms, with
        /// or without a space after the sign, go first so no stray sign stays behind. Names that
        /// share a prefix, such as n1 and n10, are told apart.
        /// </summary>
        public void DeleteSecGndNode(string node_name)
        {
            // Regex.Escape makes node names match literally; the (?!\w) lookahead stops v_n1 from
            // matching inside v_n10.
            string potential = "v_" + Regex.Escape(node_name) + @"(?!\w)";
            for (int i = 0; i < eq_Potential_Def.Count; i++)
            {
                eq_Potential_Def[i] = Regex.Replace(eq_Potential_Def[i], @"\+\s*" + potential, "");
                eq_Potential_Def[i] = Regex.Replace(eq_Potential_Def[i], @"-\s*" + potential, "");
                // With n1, "v_R1 - v_n1 + v_n2 = 0" becomes "v_R1  + v_n2 = 0"; this last pass
                // removes an unsigned leading term.
                eq_Potential_Def[i] = Regex.Replace(eq_Potential_Def[i], potential, "");
            }
            // Only the first matching entry is removed; node and node_map are left unchanged.
            for (int i = 0; i < Node_List.Count; i++)
            {
                if (Node_List[i] == node_name)
                {
                    Node_List.RemoveAt(i);
                    break;
                }
            }

        }

        /// <summary>
        /// Throws KeyNotFoundException if root is not in node_map. It marks every terminal on the
        /// root as visited and adds one child per attached element, naming the node at that
        /// element's other end.
        /// </summary>
        public void refNode(string root, string end)
        {
            int node_index = node_map[root];

            S_Node tree_root = new S_Node("Root",root);


            //탐색 시작노드 등록
            for (int i = 0; i < node[node_index].element.Count; i++)
            {
                node[node_index].element[i].isVisited = true;
                tree_root.Children.Add(new S_Node(node[node_index].element[i].element_name, GetOppositeNodeName(node[node_index].element[i].element_name, root)));
            }


            Console.Write(""); 
        }
        /// <summary>
        /// Returns the element's other terminal; if node_name matches neither, term[0] is returned.
        /// It throws for elements missing from NetList, which only SPICE_FileRead fills.
        /// </summary>
        public string GetOppositeNodeName(string element_name,string node_name)
        {
            if (NetList[element_name].term[0] == node_name)
                return NetList[element_name].term[1];
            else
                return NetList[element_name].term[0];
        }

    }
}

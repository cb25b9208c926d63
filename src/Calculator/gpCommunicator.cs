/*
 * Drives an external PARI/GP process for matrix and symbolic work. Matrices held as lists of
 * string rows are turned into GP literals such as "[1,2;3,4]", and a GP job runs that ends in
 * write(path, result). The text GP wrote to that temporary file is then read back and parsed into
 * lists again. Every query starts the single shared gp Process, feeds it commands on standard
 * input or through a script file, sends quit, waits for exit and closes it. Calls must therefore
 * run one after another, and each overwrites the temp file it names. Rank tests built on this
 * drive the row helpers: IsIndependRow compares ranks with and without a row, and
 * Build_FullRowRank drops dependent rows until the rest has full row rank.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using System.IO;

using System.Runtime;

using System.Windows.Forms;

using System.Linq;

using System.Windows;

using System.Windows.Controls;

using Wasabi;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Symbolics;
using Expression = MathNet.Symbolics.Expression;


namespace Calculator
{
    public class gpCommunicator
    {
        /// <summary>
        /// Shared by every query. StartInfo is set once in the constructor, and each call reuses it
        /// through Start, WaitForExit and Close, so two queries must not overlap.
        /// </summary>
        public Process gp = new Process();

        /// <summary>
        /// This is a prefix, not a folder on its own: file names are appended directly. With
        /// "C:\work\" the rank result goes to "C:\work\_rank_tmp.txt", while a prefix without a
        /// trailing separator gives names like "C:\work_rank_tmp.txt".
        /// </summary>
        public string tmp_path = "";
        public string tmp_rank = "_rank_tmp.txt";
        public string tmp_det = "_det_tmp.txt";
        public string tmp_str = "_str_tmp.txt";

        /// <summary>
        /// Output file of the two-argument cmd_to_GP. tmp_cmd_file holds the script that both
        /// cmd_to_GP overloads have GP read.
        /// </summary>
        public string tmp_Full_Path = "";
        public string tmp_cmd_file = "";

        public gpCommunicator(string gp_Path, string _tmp_path)
        {
            gp.StartInfo.FileName = gp_Path;

            // UseShellExecute must be false for .NET to redirect streams, and standard input has
            // to be redirected so commands can be written to GP.
            gp.StartInfo.UseShellExecute = false;
            gp.StartInfo.RedirectStandardInput = true;
            gp.StartInfo.RedirectStandardOutput = true;
            gp.StartInfo.RedirectStandardError = true;
            gp.StartInfo.CreateNoWindow = true;

            tmp_path = _tmp_path;
            tmp_Full_Path = tmp_path + "__all.txt";
            tmp_cmd_file = tmp_path + "__all__cmd.txt";


        }


        /// <summary>
        /// 行列ランクの取得
        /// </summary>
        /// <param name="matrix"></param>
        /// <returns></returns>
        public int getRank_CMD(List<List<string>> matrix)
        {
            // GP first evaluates the bare matrix literal and writes it back, so entries such as
            // "x-x" come back simplified to "0" and IsZero can test them as text. A zero matrix
            // gets rank 0 without calling matrank.
            List<List<string>> temp = MatrixParserfromGP(cmd_to_GP(tmp_path + tmp_rank, toGPMatrix(matrix,false), ""));
            if (IsZero(temp))
            {
                return 0;
            }

            // A nonzero matrix with a single row has rank 1, so matrank is skipped.
            if (matrix.Count == 1)
            {
                return 1;
            }

            string A = toGPMatrix(matrix, false);
            // GP string literals treat a backslash as an escape, so every backslash in the Windows
            // path is doubled before the command is sent; the other queries do the same.
            string tmp = string.Format("write(\"{0}\",matrank(A))", tmp_path + tmp_rank);
            tmp = tmp.Replace("\\", @"\\");

            // The old result is removed first, so if GP writes nothing, ReadAllText throws instead
            // of returning an earlier rank.
            System.IO.File.Delete(tmp_path + tmp_rank);

            gp.Start();

            // The semicolon keeps GP from echoing the matrix into the output pipe that nobody
            // reads; a large echo would fill it and block GP.
            gp.StandardInput.WriteLine("A=" + A + ";");

            gp.StandardInput.WriteLine(tmp);

            gp.StandardInput.WriteLine("quit");
            gp.WaitForExit();
            gp.Close();

            return int.Parse(System.IO.File.ReadAllText(tmp_path + tmp_rank));

        }

        public int getRank(List<List<string>> matrix)
        {

            // Same zero and single-row shortcuts as getRank_CMD, but each GP run goes through the
            // script file of cmd_to_GP; the round-trip result lands in tmp_Full_Path.
            List<List<string>> temp = MatrixParserfromGP(cmd_to_GP(toGPMatrix(matrix,false), ""));
            if (IsZero(temp))
            {
                return 0;
            }

            if (matrix.Count == 1)
            {
                return 1;
            }

            string A = toGPMatrix(matrix, false);
            string tmp = "matrank(A)";

            // If GP writes nothing, cmd_to_GP returns its failure text and int.Parse throws a
            // FormatException.
            return int.Parse(cmd_to_GP(tmp_path + tmp_rank, tmp, "A=" + A));

        }


        /// <summary>
        /// 行列ランクの取得(ただしExcept_List[n]列と]行目を除く)
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="except_List"></param>
        /// <returns></returns>
        public int getRank_CMD(List<List<string>> mat, string except_List = "-1")
        {
            // except_List holds comma-separated column indexes to leave out, e.g. "0,2". The
            // default "-1" matches no column, so the whole matrix is ranked.
            string A = GetPariMatrix(mat, except_List, "A");
            string tmp = string.Format("write(\"{0}\",matrank(Mat(A)))", tmp_path + tmp_rank);
            tmp = tmp.Replace("\\", @"\\");

            System.IO.File.Delete(tmp_path + tmp_rank);

            gp.Start();

            gp.StandardInput.WriteLine(A + ";");

            gp.StandardInput.WriteLine(tmp);

            gp.StandardInput.WriteLine("quit");
            gp.WaitForExit();
            gp.Close();

            return int.Parse(System.IO.File.ReadAllText(tmp_path + tmp_rank));

        }
        /// <summary>
        /// Ranks mat with the columns in except_List left out; IsFreeParams feeds it the index list
        /// from SearchIndex.
        /// </summary>
        public int getRank(List<List<string>> mat, string except_List = "-1")
        {
            string A = GetPariMatrix(mat, except_List, "A");
            return int.Parse(cmd_to_GP(tmp_path + tmp_rank, "matrank(Mat(A))", A));
        }

        public string getDet_CMD(List<List<string>> matrix, string matrix_as, string eq)
        {
            // The matrix is bound in GP under the name matrix_as, and eq is evaluated inside
            // matdet, so eq must yield a square matrix: with matrix_as "A" and eq "A" GP runs
            // matdet(A).
            string A = toGPMatrix(matrix, false);
            string tmp = string.Format("write(\"{0}\",matdet({1}))", tmp_path + tmp_det, eq);
            tmp = tmp.Replace("\\", @"\\");

            System.IO.File.Delete(tmp_path + tmp_det);

            gp.Start();

            gp.StandardInput.WriteLine(matrix_as + "=" + A + ";");

            gp.StandardInput.WriteLine(tmp);

            gp.StandardInput.WriteLine("quit");
            gp.WaitForExit();
            gp.Close();

            // When matdet fails GP writes no file, and that becomes the text "mat_det failed."
            // rather than an exception. A successful result is returned without stripping line
            // breaks.
            if (!System.IO.File.Exists(tmp_path + tmp_det))
            {
                return "mat_det failed.";
            }

            return System.IO.File.ReadAllText(tmp_path + tmp_det);

        }

        /// <summary>
        /// 行列型に変換する関数
        /// </summary>
        /// <param name="matrix"></param>
        /// <param name="IsScalar"></param>
        public String toGPMatrix(List<List<string>> matrix,bool IsScalar = false)
        {
            // Rows are joined with ";" and entries with ",": [["1","2"],["3","4"]] gives
            // "[1,2;3,4]". Each row needs at least one entry, or the comma removal deletes the
            // separator before it.
            StringBuilder stb = new StringBuilder();

            // With IsScalar set, a 1x1 matrix is returned as its bare entry. GP then sees a
            // scalar, not a 1x1 matrix.
            if(matrix.Count == 1 && matrix[0].Count == 1)
            {
                if (IsScalar)
                    return matrix[0][0];
            }

            stb.Append("[");
            foreach (List<string> row in matrix)
            {
                foreach (string col in row)
                {
                    stb.Append(col + ",");
                }

                stb.Remove(stb.Length - 1, 1);

                stb.Append(";");
            }

            // This drops the trailing ";" after the last row, or the "[" of a matrix without rows,
            // which becomes "[;]", GP's empty matrix.
            stb.Remove(stb.Length - 1, 1);

            stb.Append(stb.Length == 0 ? "[;]" : "]");
            return stb.ToString();
        }

        public string toGPMatrix(List<string> matrix, bool IsScalar = false)
        {
            // Builds a column: ["a","b","c"] gives "[a;b;c]", a 3x1 matrix in GP. With IsScalar a
            // one-element list gives its bare entry. An empty list yields just "]", because the
            // final removal drops the "[".
            StringBuilder stb = new StringBuilder();

            if (matrix.Count == 1)
            {
                if (IsScalar)
                    return matrix[0];
            }

            stb.Append("[");


            foreach (string element in matrix)
            {
                stb.Append(element + ";");
            }

            stb.Remove(stb.Length - 1, 1);

            stb.Append("]");

            return stb.ToString();
        }



        /// <summary>
        /// gpに問い合わせて回答を求める。
        /// </summary>
        /// <param name="_K1"></param>
        /// <param name="_K2"></param>
        /// <param name="_K3"></param>
        /// <param name="_z"></param>
        /// <param name="_x"></param>
        /// <param name="_u"></param>
        /// <returns></returns>
        public string toGPSolve(List<List<string>> _K1, List<List<string>> _K2, List<List<string>> _K3, List<string> _z, List<string> _x, List<string> _u)
        {
            string K1 = toGPMatrix(_K1);
            string K2 = toGPMatrix(_K2);
            string K3 = toGPMatrix(_K3);
            string z = toGPMatrix(_z);
            string x = toGPMatrix(_x);
            string u = toGPMatrix(_u);


            // Solves K1*z + K2*x + K3*u = 0 for z in the least-squares sense through the normal
            // equations, z = -(K1ᵀK1)^-1 K1ᵀ(K2 x + K3 u). K1ᵀK1 must be invertible, which means
            // K1 has full column rank, or GP stops with an error and writes no file.
            string cmd1 = string.Format("K1={0};K2={1};K3={2};z={3};x={4};u={5};K1t=mattranspose(K1);", K1, K2, K3, z, x, u);
            string cmd2 = string.Format("write(\"{0}\",-(K1t*K1)^-1*K1t*K2*x-(K1t*K1)^-1*K1t*K3*u)", tmp_path + tmp_str);

            cmd2 = cmd2.Replace("\\", @"\\");

            System.IO.File.Delete(tmp_path + tmp_str);

            gp.Start();

            // Sets GP's stack to 10^8 bytes before the products are formed.
            gp.StandardInput.WriteLine("allocatemem(10^8);");
            gp.StandardInput.WriteLine(cmd1);
            gp.StandardInput.WriteLine(cmd2);

            gp.StandardInput.WriteLine("quit");
            gp.WaitForExit();
            gp.Close();

            if (!System.IO.File.Exists(tmp_path + tmp_str))
            {
                return "Calculation_Failed ('Solve')...";
            }

            return System.IO.File.ReadAllText(tmp_path + tmp_str);
        }

        /// <summary>
        /// gpにコマンドを発行して実行する
        /// </summary>
        /// <param name="_tmp_path"></param>
        /// <param name="_cmd"></param>
        /// <returns></returns>
        public String cmd_to_GP_CMD(string _tmp_path, string _cmd, string _def = "")
        {
            // With _def "A=[1,2;3,4]" and _cmd "matrank(A)" the single stdin line is
            // A=[1,2;3,4];write("path",matrank(A)). An empty _def leaves a leading ";".
            string tmp = string.Format("{0};write(\"{1}\",{2})",_def, _tmp_path, _cmd);
            tmp = tmp.Replace("\\", @"\\");

            System.IO.File.Delete(_tmp_path);

            gp.Start();

            gp.StandardInput.WriteLine(tmp);

            gp.StandardInput.WriteLine("quit");
            gp.WaitForExit();
            gp.Close();

            if (!System.IO.File.Exists(_tmp_path))
            {
                return "Calculation_Failed ('Command')...";
            }

            // write ends its output with a line break, so removing CR and LF leaves one line of GP
            // text.
            return System.IO.File.ReadAllText(_tmp_path).Replace("\r", "").Replace("\n", "");
        }

        public String cmd_to_GP(string _tmp_path ,string _cmd, string _def = "")
        {


            // The whole job goes into a script file. GP then runs it with a single `read`, so long
            // matrix text never passes through one stdin line. GP quits only at the "quit;" sent
            // after it, so that line never meets a GP that has already exited.
            string tmp = string.Format("{0};write(\"{1}\",{2});", _def, _tmp_path, _cmd);

            tmp = tmp.Replace("\\", @"\\");

            // The result and the script of any earlier call are both deleted, so a result file
            // found afterwards can only come from this run.
            System.IO.File.Delete(_tmp_path);

            System.IO.File.Delete(tmp_cmd_file);

            System.IO.File.WriteAllText(tmp_cmd_file, tmp);

            gp.Start();

            // allocatemem() with no argument doubles GP's stack, so five calls raise it to 32
            // times its starting size before the script is read.
            for (int i=0;i<5;i++) {
                gp.StandardInput.WriteLine("allocatemem();");
            }

            gp.StandardInput.WriteLine("read (\"" + tmp_cmd_file.Replace("\\", @"\\") + "\")");

            gp.StandardInput.WriteLine("quit;");

            gp.WaitForExit();
            gp.Close();

            // A missing result file is reported as failure text, not an exception; callers that
            // parse a number from it then throw.
            if (!System.IO.File.Exists(_tmp_path))
            {
                return "Calculation_Failed ('Command')...";
            }

            return System.IO.File.ReadAllText(_tmp_path).Replace("\r", "").Replace("\n", "");
        }

        public string cmd_to_GP(string _cmd, string _def = "")
        {
            // Same script-file run as the three-argument overload, but the result always goes to
            // tmp_Full_Path and a missing result throws. ToGP and RightToGP call it with an empty
            // _def to have GP simplify one expression.
            string tmp = string.Format("{0};write(\"{1}\",{2});", _def, tmp_Full_Path, _cmd);
            
            tmp = tmp.Replace("\\", @"\\");

            System.IO.File.Delete(tmp_Full_Path);

            System.IO.File.Delete(tmp_cmd_file);

            System.IO.File.WriteAllText(tmp_cmd_file, tmp);

            gp.Start();

            for (int i=0;i<5;i++) {
                gp.StandardInput.WriteLine("allocatemem();");
            }


            gp.StandardInput.WriteLine("read (\"" + tmp_cmd_file.Replace("\\", @"\\") + "\");");

            gp.StandardInput.WriteLine("quit;");
            gp.WaitForExit();
            gp.Close();

            if (!System.IO.File.Exists(tmp_Full_Path))
            {
                throw new Exception();
            }

            return System.IO.File.ReadAllText(tmp_Full_Path).Replace("\r", "").Replace("\n", "");
        }

        public void toGPSolve(List<List<string>> _K1, List<List<string>> _K2, List<List<string>> _K3, ref string C, ref string D)
        {
            string K1 = toGPMatrix(_K1);
            string K2 = toGPMatrix(_K2);
            string K3 = toGPMatrix(_K3);

            // Each GP process starts empty, so both runs redefine K1, K2, K3 and K1t. C =
            // -(K1ᵀK1)^-1 K1ᵀK2 and D = -(K1ᵀK1)^-1 K1ᵀK3 are the coefficients of x and u in the
            // least-squares z.
            string cmd1 = string.Format("K1={0};K2={1};K3={2};K1t=mattranspose(K1);", K1, K2, K3);
            string exC = "-(K1t*K1)^-1*K1t*K2";
            string exD = "-(K1t*K1)^-1*K1t*K3";

            // Both runs share one output file: the first result is read back before the second run
            // deletes and rewrites it.
            C = cmd_to_GP(tmp_path + tmp_str, exC, cmd1);
            D = cmd_to_GP(tmp_path + tmp_str, exD, cmd1);
        }

        public void toGPSolve_xdot_equals(List<List<string>> _F, List<string> _z, ref string C, ref string D)
        {
            // IsScalar is set, so a 1x1 F becomes a scalar and F^(-1) is a plain reciprocal.
            string F = toGPMatrix(_F, true);
            string z = toGPMatrix(_z, true);


            // The incoming C and D are GP text, for example from toGPSolve, bound to GP variables
            // of the same names, and F^(-1)*C replaces C. D is computed in its own run from its
            // original value, so overwriting C first does not touch it.
            string cmd1 = string.Format("F={0};z={1};C={2};", F, z,C);
            string exC = "F^(-1)*C";

            C = cmd_to_GP(tmp_path + tmp_str, exC, cmd1) ;
            cmd1 = string.Format("F={0};z={1};D={2};", F, z, D);
            exC = "F^(-1)*D";
            D = cmd_to_GP(tmp_path + tmp_str, exC, cmd1);
        }
        public string toGPSolve_xdot_equals(List<List<string>> _F, List<string> _z)
        {
            // IsScalar stays false here, so a 1x1 F stays a matrix and F^(-1) is a matrix inverse.
            // The job goes through stdin as in getDet_CMD, and a failed run returns the fixed
            // message below instead of a result.
            string F = toGPMatrix(_F);
            
            string z = toGPMatrix(_z);


            
            string cmd1 = string.Format("F={0};z={1};", F, z);
            string cmd2 = string.Format("write(\"{0}\",F^(-1) * z)", tmp_path + tmp_str);

            cmd2 = cmd2.Replace("\\", @"\\");

            System.IO.File.Delete(tmp_path + tmp_str);

            gp.Start();

            gp.StandardInput.WriteLine(cmd1);
            gp.StandardInput.WriteLine(cmd2);

            gp.StandardInput.WriteLine("quit");
            gp.WaitForExit();
            gp.Close();

            if (!System.IO.File.Exists(tmp_path + tmp_str))
            {
                return "コマンド実行の失敗...";
            }

            return System.IO.File.ReadAllText(tmp_path + tmp_str);
        }

        /// <summary>
        /// gpによる結果からベクトルをパースする
        /// </summary>
        /// <param name="result_vector"></param>
        /// <returns></returns>
        public List<string> VectorParserfromGP(string result_vector)
        {
            List<string> row = new List<string>();
            if(result_vector == "")
            {
                return row;
            }

            // Only ";" separates entries, so a column "[1;2;3]" gives "1","2","3" while a row "[1,
            // 2]" stays one entry "1, 2". Entries are not trimmed.
            string[] _mat_row = result_vector.Replace("[", "").Replace("]", "").Replace("\n", "").Split(';');

            row.AddRange(_mat_row);

            return row;
        }

        /// <summary>
        /// gpによる結果からベクトルをパースする
        /// </summary>
        /// <param name="pari_gp_vec"></param>
        /// <returns></returns>
        public string[] GetVectorList(string pari_gp_vec)
        {


            // Unlike VectorParserfromGP, this keeps newlines and turns an empty string into one
            // empty entry.
            string tmp = pari_gp_vec.Replace("[", "").Replace("]", "");

            string[] vec_string_list = tmp.Split(';');

            return vec_string_list;
        }


        /// <summary>
        /// gpによる結果から行列をパースする
        /// </summary>
        /// <param name="result_matrix"></param>
        /// <returns></returns>
        public List<List<string>> MatrixParserfromGP(string result_matrix)
        {
            List<List<string>> matrix = new List<List<string>>();

            // Brackets and newlines are dropped, rows are split on ";" and entries on ",". "[1, 0;
            // 0, 1]" gives [["1"," 0"],[" 0"," 1"]], so entries keep the spaces GP prints, which
            // IsZero strips.
            string[] _mat_row = result_matrix.Replace("[", "").Replace("]", "").Replace("\n", "").Split(';');
            char[] _cols = { ',' };

            List<string> tmp_row;
            string[] tmp_cols;

            foreach (string mat_row in _mat_row)
            {
                tmp_row = new List<string>();
                // RemoveEmptyEntries makes an empty row string an empty row rather than one
                // holding "".
                tmp_cols = mat_row.Split(_cols, StringSplitOptions.RemoveEmptyEntries);

                tmp_row.AddRange(tmp_cols);

                matrix.Add(tmp_row);
            }

            return matrix;
        }

        /// <summary>
        /// gpに問い合わせて回答を求める(ただしサイズを調整せず、同じ行数で解くので代数方程式を作る操作の結果を直接gpに渡す必要がある)
        /// </summary>
        /// <param name="M">代数方程式を正規行列にしたもの</param>
        /// <param name="B">M・x = Bにおけるx</param>
        /// <param name="signOfB"></param>
        /// <returns></returns>
        public List<List<string>> GaussianElimination_from_gp(List<List<string>> M, List<List<string>> B, string signOfB = "")
        {
            
            string command;
            // For a 1x1 M, M is bound as a scalar and the answer is B / M. Otherwise matsolve(M,
            // B) solves M·X = B. signOfB is pasted as text in front of B, so "-" gives
            // "matsolve(M,-B)" and solves M·X = -B.
            if(M.Count == 1 && M[0].Count == 1)
            {
                string def_M = string.Format("M={0};",M[0][0]);
                string def_B = GetPariMatrix(B, "-1", "B"); 
                command = cmd_to_GP(tmp_path + tmp_str, signOfB + "B / M", def_M + ";" + def_B +";");
            }
            else
            {
                string def_M = GetPariMatrix(M, "-1", "M");
                string def_B = GetPariMatrix(B, "-1", "B");

                command = cmd_to_GP(tmp_path + tmp_str, "matsolve(M," + signOfB + "B)", def_M + ";" + def_B + ";");
            }

            // If GP writes nothing, the failure text of cmd_to_GP comes back here as a one-entry
            // matrix.
            return MatrixParserfromGP(command);
        }

        /// <summary>
        /// 要素がすべてゼロかどうか判断する
        /// </summary>
        /// <param name="mat"></param>
        /// <returns></returns>
        public bool IsZero(List<List<string>> mat)
        {
            // Entries count as zero only if, after removing spaces and CR, they are exactly "0";
            // "0.0" or "x-x" do not, which is why getRank has GP simplify entries first. A matrix
            // with no entries counts as zero.
            for (int i = 0; i < mat.Count; i++)
            {
                for (int j = 0; j < mat[i].Count; j++)
                {
                    if(mat[i][j].Replace(" ","").Replace("\r","") != "0")
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// ベクトルから要素を除外する
        /// </summary>
        public List<string> Except_Element_From_Vector(List<string> vec, List<string> element)
        {
            // Keeps the entries of vec that are not in element, in their order and with repeats
            // kept: vec [a,b,b,c] and element [a] give [b,b,c].
            List<string> v = new List<string>();

            for (int i = 0; i < vec.Count; i++)
            {
                if (!Is_Element_In_Vector(element, vec[i]))
                {
                    v.Add(vec[i]);
                }
            }
            return v;
        }

        /// <summary>
        /// v_とi_を入れ替えた変数のベクトルを作る
        /// </summary>
        /// <param name="vec"></param>
        /// <returns></returns>
        public List<string> Make_Not_Free_Variable_Vector(List<string> vec)
        {
            List<string> ret = new List<string>();
            string element_name = "";

            // Swaps the two-character prefix: "v_R1" gives "i_R1" and "i_C2" gives "v_C2". Entries
            // with any other prefix are dropped, and an entry shorter than two characters makes
            // Substring throw.
            foreach (var e in vec)
            {
                element_name = e.Substring(2, e.Count() - 2);
                if (e.Substring(0, 2) == "v_")
                {
                    ret.Add("i_" + element_name);
                }
                else if (e.Substring(0, 2) == "i_")
                {
                    ret.Add("v_" + element_name);
                }

            }

            return ret;
        }

        /// <summary>
        /// ベクトル中に要素が含まれているかどうかを判定する
        /// </summary>
        /// <param name="vec"></param>
        /// <param name="element"></param>
        /// <returns></returns>
        public bool Is_Element_In_Vector(List<string> vec, string element)
        {

            foreach (string v in vec)
            {
                if (v == element)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// リストをgpの列ベクトル型に変換する関数
        /// </summary>
        /// <param name="vec"></param>
        /// <returns></returns>
        public string toGPVector(List<string> vec)
        {
            // Same column form as the list overload of toGPMatrix, but without the scalar case:
            // ["a","b"] gives "[a;b]", and an empty list yields "]".
            StringBuilder stb = new StringBuilder();

            stb.Append("[");

            for (int i = 0; i < vec.Count; i++)
            {
                stb.Append(vec[i] + ";");
            }

            stb.Remove(stb.Length - 1, 1);

            stb.Append("]");

            return stb.ToString();
        }

        public List<string> MultiplyMatrix(List<List<string>> A, List<string> B)
        {

            // An m-by-n A times an n-entry column B is an m-by-1 matrix, which GP writes with ";"
            // between rows, so VectorParserfromGP returns one string per row. The rank temp file
            // is reused as output.
            string A_Pari_vec = GetPariMatrix(A, "-1", "A") + ";";
            string B_Pari_vec = "B=" + toGPVector(B) + ";";

            return VectorParserfromGP(cmd_to_GP(tmp_path + tmp_rank, "A*B", A_Pari_vec + B_Pari_vec));
        }

        public String SearchIndex(List<string> All_Variable, List<string> variable) 
        {
            // All_Variable [a,b,c] and variable [c,x,a] give "2,0": names not in All_Variable are
            // skipped, and the order follows variable.
            string indexof = "";
            int num = -1;
            for (int i= 0; i < variable.Count(); i++ ) 
            {
                num = All_Variable.IndexOf(variable[i]);
                if (num != -1)
                {
                    indexof = indexof + num + ",";
                }
            }
            // This removes the trailing ",". If no name was found, "-1" keeps every column.
            indexof = indexof == "" ? "-1" : indexof.Remove((indexof.Count()) - 1);
            return indexof;
        }

        public bool IsFreeParams(List<List<string>> mat, List<string> All_Variable, List<string> Assume_free_variable)
        {
            // True when dropping the columns of the assumed free variables leaves the rank
            // unchanged, so the remaining columns still span the column space. If none of the
            // names is found, the list is "-1" and both ranks are equal.
            var assumeRank = getRank(mat, SearchIndex(All_Variable, Assume_free_variable));
            var matRank = getRank(mat);

            return matRank == assumeRank;
        }
        public bool IsIndependRow(List<List<string>> mat, int row_index)
        {

            // A row is independent of the others exactly when removing it lowers the rank. In rows
            // (1,0),(2,0),(0,1), removing (2,0) keeps rank 2, so that row is dependent. Each call
            // starts GP up to three times.
            var MATRANK = getRank(mat);
            var RowRANK = getRank_Row(mat, row_index.ToString());

            if (MATRANK != RowRANK)
            {
                return true;
            }
            return false;

        }
        public int getRank_Row(List<List<string>> mat, string except_List = "-1")
        {
            // except_List holds comma-separated row indexes, and the default "-1" removes no row.
            System.IO.File.Delete(tmp_path + tmp_rank);

            string A = GetPariMatrix_on_Row(mat, except_List);

            // Mat turns a single remaining row, which GP reads as a vector, into a matrix. If
            // except_List is empty, A is not defined and GP ranks the bare variable A instead.
            return Convert.ToInt32(cmd_to_GP(tmp_path + tmp_rank, "matrank(Mat(A))", A));
        }

        public string PariVector(string vec_name_list, string m = "F")
        {
            // Turns "a,b" into "F=[a;b]", a column bound to m; an empty list gives "", so nothing
            // is defined.
            if(vec_name_list == "")
            {
                return "";
            }

            StringBuilder stb = new StringBuilder();

            var except_array = vec_name_list.Split(',');
            stb.Append(m + "=[");
            
            for (int i = 0; i < except_array.Count() ; i++)
            {
                stb.Append(except_array[i]);
                stb.Append(";");
            }
            stb.Remove(stb.Length - 1, 1);
            stb.Append("]");

            return stb.ToString();
        }
        /// <summary>
        /// gp_ファイルへ書き込むための型に変換する関数
        /// </summary>
        /// <param name="mat"></param>
        /// <param name="except_List"></param>
        /// <returns></returns>
        public string GetPariMatrix(List<List<string>> mat, string except_List = "-1", string m = "A")
        {
            // An empty list returns "" and defines no GP variable, unlike the default "-1", which
            // leaves out nothing.
            if (except_List == "")
            {
                return "";
            }

            StringBuilder stb = new StringBuilder();

            var except_array = except_List.Split(',');
            bool bl = false;

            stb.Append(m + "=[");

            // The column count comes from the first row, so every row needs at least that many
            // entries. For a 2x3 matrix and except_List "1" the result is "A=[m00,m02;m10,m12]".
            // Every index is parsed again for each cell, so a non-numeric one throws
            // FormatException. At least one column must remain, or the comma removal eats the
            // preceding ";".
            for (int i = 0; i < mat.Count(); i++)
            {
                for (int j = 0; j < mat[0].Count(); j++)
                {
                    for (int k = 0; k < except_array.Count(); k++)
                    {
                        if (Int32.Parse(except_array[k]) == j)
                        {
                            bl = true;
                        }
                    }

                    if (bl)
                    {
                        bl = false;
                        continue;
                    }

                    stb.Append(mat[i][j] + ",");
                }

                stb.Remove(stb.Length - 1, 1);
                stb.Append(";");
            }
            stb.Remove(stb.Length - 1, 1);

            stb.Append("]");

            //生成されたPari_GPの行列
            return stb.ToString();

        }

        public string GetPariMatrix_on_Row(List<List<string>> mat, string except_List = "-1")
        {
            if (except_List == "")
            {
                return "";
            }

            StringBuilder stb = new StringBuilder();

            var except_array = except_List.Split(',');
            bool bl = false;

            stb.Append("A=[");

            // For three rows and except_List "1" the result is "A=[r0;r2]". The variable name is
            // always A, whatever m the other builders use.
            for (int i = 0; i < mat.Count(); i++)
            {
                for (int k = 0; k < except_array.Count(); k++)
                {
                    if (Int32.Parse(except_array[k]) == i)
                    {
                        bl = true;
                        break;
                    }
                }

                if (bl)
                {
                    bl = false;
                    continue;
                }

                for (int j = 0; j < mat[0].Count(); j++)
                {
                    stb.Append(mat[i][j] + ",");
                }

                stb.Remove(stb.Length - 1, 1);
                stb.Append(";");
            }
            stb.Remove(stb.Length - 1, 1);

            // With every row left out this gives "A=[;]", GP's empty matrix, whose rank is 0.
            stb.Append(stb[stb.Length - 1] == '=' ? "[;]" : "]");

            //生成されたPari_GPの行列
            return stb.ToString();

        }

        public string GetPariMatrix_Take(List<List<string>> mat, string take_List = "-1", string m = "A")
        {
            if (take_List == "")
            {
                return "";
            }

            StringBuilder stb = new StringBuilder();

            var take_array = take_List.Split(',');

            stb.Append(m + "=[");

            // Keeps only the listed columns in the matrix's own order: take_List "2,0" on row
            // [a,b,c] gives "a,c". An index listed twice copies that column twice, and indexes
            // outside the row are ignored.
            for (int i = 0; i < mat.Count(); i++)
            {
                for (int j = 0; j < mat[0].Count(); j++)
                {
                    for (int k = 0; k < take_array.Count(); k++)
                    {
                        if (Int32.Parse(take_array[k]) == j)
                        {
                            stb.Append(mat[i][j] + ",");
                        }
                    }
                }

                stb.Remove(stb.Length - 1, 1);
                stb.Append(";");
            }
            stb.Remove(stb.Length - 1, 1);

            stb.Append("]");

            //生成されたPari_GPの行列
            return stb.ToString();

        }

        /// <summary>
        /// 行列の行に着目して、行フルランク形式に整形した行列を作る関数
        /// </summary>
        /// <param name="mat"></param>
        /// <returns></returns>
        public List<List<string>> Build_FullRowRank(List<List<string>> mat)
        {
            // mat_copy is a new list over the same row objects, so removing rows leaves mat's list
            // intact while the rows themselves stay shared.
            List<List<string>> mat_copy = new List<List<string>>();

            foreach(List<string> row in mat)
            {
                mat_copy.Add(row);
            }
            
                int remove_index = -1;
                // Each pass drops the first row whose removal keeps the rank, and the loop repeats
                // until the rank equals the row count. For rows r0, r1=2·r0, r2, r0 goes first,
                // leaving [r1, r2] with rank 2. The body runs at least once, and every rank test
                // starts GP again.
                do
                {
                    remove_index = -1;
                    for (int i = 0; i < mat_copy.Count; i++)
                    {
                        if (!IsIndependRow(mat_copy, i))
                        {
                            remove_index = i;
                            break;
                        }
                    }

                    if (remove_index != -1)
                    {
                        mat_copy.RemoveAt(remove_index);
                    }

                } while (getRank(mat_copy) != mat_copy.Count);

                return mat_copy;
            
        }

        public List<List<string>> Build_FullRowRank(List<List<string>> mat, List<int> removed_index)
        {
            List<List<string>> mat_copy = new List<List<string>>();

            foreach (List<string> row in mat)
            {
                mat_copy.Add(row);
            }

            int remove_index = -1;
            do
            {
                remove_index = -1;
                for (int i = 0; i < mat_copy.Count; i++)
                {
                    if (!IsIndependRow(mat_copy, i))
                    {
                        remove_index = i;
                        break;
                    }
                }

                if (remove_index != -1)
                {
                    mat_copy.RemoveAt(remove_index);
                    // The recorded indexes are positions in the list as it was at that removal,
                    // not in mat: dropping row 0 of [r0,r1,r2] twice records [0,0].
                    removed_index.Add(remove_index);
                }

            } while (getRank(mat_copy) != mat_copy.Count);

            return mat_copy;

        }


        /// <summary>
        /// 数式で書かれたMathNetのリストをgpで使われる形式の数式にして返す
        /// </summary>
        /// <param name="eq"></param>
        /// <returns></returns>
        public List<string> ToGP(List<Expression> eq)
        {
            List<string> result = new List<string>();

            // Each MathNet expression is printed in infix form and evaluated by GP in its own run.
            // The list holds GP's simplified text, one entry per expression, in order.
            foreach(Expression e in eq)
            {
                result.Add(cmd_to_GP(Infix.Print(e), ""));
            }

            return result;

        }

        public List<string> RightToGP(List<SymbolValue> eq) 
        {
            List<string> result = new List<string>();

            foreach (SymbolValue s in eq)
            {
                // Only the value passes through GP. The symbol is printed as is and joined with "
                // == ", giving text such as "x == 2*y".
                result.Add(Infix.Print(s.Symbol) + " == " + cmd_to_GP(Infix.Print(s.Value), ""));
            }

            return result;
        }

    }



}

/*
 * Turns a SPICE netlist into state-space matrices A and B for x' = A x + B u, with matrix algebra
 * delegated to a PARI/GP executable. btn_do_Click checks the input paths and reads the netlist
 * into cf (CalFile). It then runs Calculate_As_Vs_existed when the circuit has voltage sources, or
 * Calculate_As_Is_existed when it does not. Both methods eliminate variables by repeated symbolic
 * substitution through cal (CalCore), trim a combined coefficient matrix to full row rank and
 * store the parsed results in cal.rA and cal.rB. The MATLAB, Scilab, Mathematica, TeX and
 * transfer-function handlers read the shared cf and cal fields, so they only make sense after a
 * calculation, which is why btn_do_Click enables their buttons. The four path boxes and the window
 * position are loaded from a config file in Window_Loaded and written back in Window_Closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.IO;
using System.Windows.Media.Effects;
using System.Threading;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Media;
using System.Globalization;
using System.Reflection;
using MathNet.Numerics.LinearAlgebra;
using MathNet.Numerics.LinearAlgebra.Double;
using MathNet.Symbolics;
using System.Data;
using System.Windows.Data;
using Calculator;

namespace Wasabi
{
    using Infix = MathNet.Symbolics.Infix;
    using Expression = MathNet.Symbolics.Expression;

    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Lives in the application's startup folder. readConfig and saveConfig use it as a
        /// six-line file: netlist path, working folder, gp path, symcore path, window Left, window
        /// Top.
        /// </summary>
        private readonly string config_file = System.Windows.Forms.Application.StartupPath + "\\config.conf";
        /// <summary>
        /// Used only as the fallback for textBox4 when neither the config file nor the user
        /// supplied a symcore path.
        /// </summary>
        private readonly string symcore = System.Windows.Forms.Application.StartupPath + "\\symcore.exe";

        /// <summary>
        /// 座標
        /// </summary>
        private double left;
        /// <summary>
        /// left and top stay 0 unless readConfig finds two parseable position lines. Window_Loaded
        /// applies them either way, so with no saved position the window opens at screen
        /// coordinates 0,0 before Display_Size.OptimizeWindow runs.
        /// </summary>
        private double top;

        /// <summary>
        /// 計算用オブジェクト
        /// </summary>
        private Calculator.CalFile cf;
        /// <summary>
        /// cf holds the parsed netlist lists, such as R_List, V_List, I_List and Node_List. cal is
        /// replaced with a new CalCore by btn_do_Click and again at the start of each calculation
        /// method, so the export handlers always see the instance the latest run left behind.
        /// </summary>
        private Calculator.CalCore cal;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MainWindow()
        {
            //随時指定にセット
            if ((!System.Threading.Thread.CurrentThread.CurrentUICulture.Name.StartsWith("ja")) && (!System.Threading.Thread.CurrentThread.CurrentUICulture.Name.StartsWith("en")))
            {
                // Any UI culture other than Japanese or English is switched to neutral English
                // before InitializeComponent. This means resource lookups such as
                // Properties.Resources messages use the English culture for the rest of the
                // thread.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo("en", false) ;
            }

            InitializeComponent();
        }

        /// <summary>
        /// ファイルのダイアログを開いて取得
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        private string openFileDialog(String extension)
        {
            // An empty string is the "cancelled" signal; each chooser handler tests for "" and
            // then leaves its text box unchanged.
            String result = "";
            Microsoft.Win32.OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = extension;
            // ShowDialog returns bool?, and only an explicit true counts as a choice; false or
            // null leaves result empty.
            bool? res = ofd.ShowDialog();
            if (res == true)
            {
                result = ofd.FileName;
            }

            return result;
        }

        /// <summary>
        /// フォルダのダイアログを開いて取得
        /// </summary>
        /// <returns></returns>
        private string folderDialog()
        {
            // Same empty-string convention as openFileDialog, so a cancelled folder browser leaves
            // textBox2 as it was.
            String result = "";
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                result = fbd.SelectedPath;
            }

            return result;
        }

        /// <summary>
        /// コンフィグを読み込む
        /// </summary>
        private void readConfig()
        {
            // The first four lines are read without a length check, so the config file must hold
            // at least four lines, or the indexing throws before any text box is filled.
            String[] att = File.ReadLines(config_file).ToArray();
            textBox1.Text = att[0];
            textBox2.Text = att[1];
            textBox3.Text = att[2];
            textBox4.Text = att[3];
            // The position is restored only when there are six or more lines and both lines parse
            // as doubles. Otherwise left and top keep their previous values, which are 0 on first
            // load.
            if (att.Count() > 5)
            {
                double l = 0, t = 0;
                // TryParse uses the current culture, which matches how saveConfig writes Left and
                // Top with ToString on the same machine.
                if (Double.TryParse(att[4], out l) && Double.TryParse(att[5], out t))
                {
                    this.left = l;
                    this.top = t;
                }
            }
        }

        /// <summary>
        /// コンフィグファイルを保存する
        /// </summary>
        private void saveConfig()
        {
            // Writes exactly the layout readConfig expects. The last two lines come from the live
            // Left and Top properties, not from the left and top fields, so a window moved by the
            // user is remembered.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(textBox1.Text);
            sb.AppendLine(textBox2.Text);
            sb.AppendLine(textBox3.Text);
            sb.AppendLine(textBox4.Text);
            sb.AppendLine(this.Left.ToString());
            sb.AppendLine(this.Top.ToString());
            // WriteAllText replaces the whole file each time, so nothing from an older config
            // survives.
            System.IO.File.WriteAllText(config_file, sb.ToString());
        }

        /// <summary>
        /// ファイルのダイアログを開いて内容を保存する
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        private void saveFileDialog(string content, String extension)
        {
            // The content is written only when the user confirms a file name; on cancel the
            // prepared text is discarded.
            Microsoft.Win32.SaveFileDialog ofd = new Microsoft.Win32.SaveFileDialog();
            ofd.Filter = extension;
            bool? res = ofd.ShowDialog();

            if (res == true)
            {
                System.IO.File.WriteAllText(ofd.FileName, content);
            }

        }

        /// <summary>
        /// 待機中
        /// </summary>
        public void DoEvents()
        {
            // Pushes a nested dispatcher frame and queues ExitFrames at Background priority.
            // Because Background is below rendering and input priority, all pending
            // higher-priority work, such as repainting a label, runs before the frame is released
            // and the caller continues.
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, new
            DispatcherOperationCallback(ExitFrames), frame);
            Dispatcher.PushFrame(frame);
        }

        /// <summary>
        /// もう一段階待機中
        /// </summary>
        /// <param name="f"></param>
        /// <returns></returns>
        public object ExitFrames(object f)
        {
            ((DispatcherFrame)f).Continue = false;
            // Setting Continue to false ends the nested frame, so Dispatcher.PushFrame in DoEvents
            // returns.
            return null;
        }

        private void btn_net_choose_Click(object sender, RoutedEventArgs e)
        {
            // Each of the four chooser handlers blurs the grid, shows a dialog, writes the result
            // into its box only when it is non-empty, and then removes the blur.
            BlurEF();
            string res = openFileDialog("netlist|*.net");
            if (res != "")
            {
                textBox1.Text = res;
            }
            unBlurEF();
        }

        private void btn_working_choose_Click(object sender, RoutedEventArgs e)
        {
            BlurEF();
            string res = folderDialog();
            if (res != "")
            {
                // A trailing backslash is added so later code can append file names directly, for
                // example textBox2.Text + "transfer.txt".
                textBox2.Text = res + "\\";
            }
            unBlurEF();
        }

        private void btn_pari_choose_Click(object sender, RoutedEventArgs e)
        {
            BlurEF();
            // The filter limits the dialog to .exe files; the chosen path goes to textBox3, which
            // btn_do_Click requires to exist.
            string res = openFileDialog("gp.exe|*.exe");
            if (res != "")
            {
                textBox3.Text = res;
            }
            unBlurEF();
        }

        private void btn_sscore_choose_Click(object sender, RoutedEventArgs e)
        {
            BlurEF();
            string res = openFileDialog("symcore.exe|*.exe");
            if (res != "")
            {
                textBox4.Text = res;
            }
            unBlurEF();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The config is applied before the symcore default, so a saved symcore path takes
            // precedence over the one next to the executable.
            if (File.Exists(config_file))
            {
                this.readConfig();
            }
            if (textBox4.Text == "")
            {
                textBox4.Text = symcore;
            }
            // These run even without a config file, in which case both fields are still 0.
            this.Left = left;
            this.Top = top;

            Calculator.Display_Size.OptimizeWindow(this);

            //自動的に実行
            string[] args = Environment.GetCommandLineArgs();
            // GetCommandLineArgs puts the executable path at index 0. A call like "Wasabi.exe
            // -start C:\work\amp.net" therefore gives args[1] == "-start" and args[2] as the
            // netlist, which is loaded into textBox1 and calculated at once through the normal
            // button handler.
            if (args.Count() > 2 && args[1] == "-start")
            {
                textBox1.Text = args[2];
                btn_do_Click(sender, e);
            }
        }

        private void btn_do_Click(object sender, RoutedEventArgs e)
        {
            // Each failed check blurs the grid, shows a message, clears the effect and returns
            // before cf or cal is touched, so the previous results stay usable.
            if (textBox1.Text == "")
            {
                BlurEF();
                MessageBox.Show(Wasabi.Properties.Resources.msg_netlist_empty);
                MainGrid.Effect = null; return;
            }

            if (!File.Exists(textBox1.Text))
            {
                BlurEF();
                MessageBox.Show(Wasabi.Properties.Resources.msg_netlist_notfound);
                MainGrid.Effect = null; return;
            }

            // The folder text is normalised before the existence check. Because AppendText edits
            // the text box itself, the normalised path is also what saveConfig later stores.
            if (!textBox2.Text.EndsWith("\\"))
            {
                textBox2.AppendText("\\");
            }

            if (!Directory.Exists(textBox2.Text))
            {
                BlurEF();
                MessageBox.Show(Wasabi.Properties.Resources.msg_temp_notfound);
                MainGrid.Effect = null; return;
            }

            // Only the gp path is checked here; the symcore path in textBox4 is not consulted by
            // this handler.
            if (!File.Exists(textBox3.Text))
            {
                BlurEF();
                MessageBox.Show(Wasabi.Properties.Resources.msg_parigp_notfound);
                MainGrid.Effect = null; return;
            }
            String pari = textBox3.Text;
            String tmp = textBox2.Text;
            // The label is set and DoEvents is called so that "Running...." is drawn before the
            // long synchronous calculation blocks the UI thread.
            this.lbl_msg_show.Content = "Running....";
            DoEvents();
            cf = new Calculator.CalFile();
            // SPICE_FileRead is called before the try block, so an exception it throws is not
            // handled by the catch below.
            cf.SPICE_FileRead(textBox1.Text);

            // The calculation methods replace this instance at their start. Creating it here gives
            // cal a fresh value for this run even before either method is entered.
            cal = new Calculator.CalCore(cf.Std_FSharp, cf.FSharp_Std);
            try
            {
                // Only a warning: after the message box, execution continues into the branch
                // below.
                if (cf.I_List.Count > 1 || (cf.I_List.Count > 0 && cf.V_List.Count > 0))
                {
                    MessageBox.Show("Not supported... You have many current sources or mix current sources and voltage sources in your circuit.");
                }

                // The presence of at least one voltage source decides the method. Otherwise the
                // current-source path runs even if I_List is also empty.
                if (cf.V_List.Count > 0)
                {
                    //Main Work
                    Calculate_As_Vs_existed(cf, pari, tmp);
                }
                else
                {
                    //今のところは,当初の実装
                    MessageBox.Show("Not supported... You have many current sources or mix current sources and voltage sources in your circuit.");
                    Calculate_As_Is_existed(cf, pari, tmp);
                }

                // The export buttons read cal.rA from this run's new CalCore, so they are enabled
                // only when the calculation filled it.
                btn_matlab.IsEnabled = cal.rA.Count > 0;
                // A method that returns early, because there is no C, L or E, leaves cal.rA as the
                // new CalCore holds it, so the button state follows whatever count that gives.
                btn_mathematica.IsEnabled = cal.rA.Count > 0;
                btn_tex.IsEnabled = cal.rA.Count > 0;
                btn_transfer.IsEnabled = cal.rA.Count > 0;
                btn_scilab.IsEnabled = cal.rA.Count > 0;

                // Refills the ground-node list from the new cf so the dependent-variable solver
                // offers this netlist's nodes.
                Enable_Solver();
            }
            catch (Exception ex)
            {
                BlurEF();
                // Any exception from the calculation, including errors from gp or from symbolic
                // substitution, is shown with its message and clears the status label.
                MessageBox.Show("....\r\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                MainGrid.Effect = null;
                this.lbl_msg_show.Content = "";
            }

            // Also runs after the catch, so the label is cleared whether the run succeeded or
            // failed.
            this.lbl_msg_show.Content = "";


        }

        /// <summary>
        /// Chooses one of the two free-parameter solvers by whether the netlist has resistors; each
        /// builds its own gpCommunicator and CalCore.
        /// </summary>
        private void Solve_NewMethod(Calculator.CalFile cf, String pari_gp, string tmp_path)
        {

            if (cf.R_List.Count == 0)
            {
                Solve_if_NO_R_Exists(cf, pari_gp, tmp_path);

            }
            else
            {
                Solve_If_R_Exists(cf, pari_gp, tmp_path);
            }

            return;
        }

        private void Solve_if_NO_R_Exists(Calculator.CalFile cf, string pari_gp, string tmp_path)
        {
            // A new gpCommunicator is built on every call from the gp path and the temporary
            // folder it exchanges files through.
            Calculator.gpCommunicator pari = new Calculator.gpCommunicator(pari_gp, tmp_path);

            //生の値の方程式を定義
            cal = new Calculator.CalCore(cf.Std_FSharp, cf.FSharp_Std);
            // Potential-difference definitions, KCL and element laws are loaded in this order,
            // followed by the node list. This is the same setup that Solve_If_R_Exists performs.
            cal.build_eq_PD(cf.eq_Potential_Def);
            cal.build_eq_KCL(cf.eq_KCL);
            cal.build_eq_LAW(cf.eq_KVL_LAW);
            cal.node_element_List = cf.Node_List;

            // This solver only handles resistor-free circuits, so it stops here when any resistor
            // exists.
            if (cf.R_List.Count != 0)
    return;


            // Entire_Element_Def fixes the column order of every coefficient matrix built from it
            // below.
            List<String> Entire_Element_Def = cal.make_vector(cf.L_List, cf.C_List, cf.R_List, cf.E_List, cf.V_List, cf.I_List, cf.Node_List);
            //理想バッファを敷居に短絡吸収する方法を使用する.ベクトルの省略が可能になる

            //ここでのGNDは敷居サイズがGNDとなる.自由な2つのみが残る.
            //従来のGNDでは(n-1)Cr(k)が残るのに対して,こちらの手法では,(n-1)Cr(k-b)が得られる
            //得られるGNDベクトルの数の差はちょうど,理想バッファの数に相当する
            List<String> Entire_Free_Definition_of_Element = cal.make_vector_as_default_free(
                cf.L_List,
                cf.C_List,
                //E,V,L以外...Zベクトル
                cf.E_List,
                cf.V_List,
                cf.I_List,
                //GND
                cf.GND_List
            );

            // Only the potential-difference and KCL equations form the system; the row order of
            // entire_Eq matches the rows of Entire_Coef_Matrix.
            List<eqLine> entire_Eq = new List<eqLine>();
            entire_Eq.AddRange(cal.eq_PD_List);
            entire_Eq.AddRange(cal.eq_KCL_List);

            //KVLは無いが...あったとしても右辺が0となるのでどのような組み合わせでも表現可能なので行列にする必要は無い
            List<List<string>> Entire_Coef_Matrix = cal.make_coef_matrix(entire_Eq, Entire_Element_Def);
            List<int> garbages = new List<int>();

            // The indexes Build_FullRowRank leaves in garbages are the equations dropped from
            // entire_Eq below, which leaves rows of full rank.
            pari.Build_FullRowRank(Entire_Coef_Matrix, garbages);
            // Descending order keeps the remaining indexes valid while removing. For garbages
            // {2,5}, removing 5 first and then 2 hits the right rows, whereas removing 2 first
            // would shift the old row 5 to index 4.
            garbages.Sort(delegate(int a, int b) {
                return b - a;
            });


            for (int i = 0; i < garbages.Count; i++)
            {
                entire_Eq.RemoveAt(garbages[i]);
            }

            List<String> Free_Vector_List = new List<string>();
            List<String> Permuted_Vector = new List<string>();
            List<List<String>> Z_Matrix = new List<List<string>>();
            List<List<String>> Free_Matrix = new List<List<string>>();
            // The free variables c come from make_vector_as_default_free. Permuted_Vector, the
            // dependent variables z, is every element of Entire_Element_Def that
            // Except_Element_From_Vector does not drop.
            Free_Vector_List.AddRange(Entire_Free_Definition_of_Element);
            Permuted_Vector.AddRange(pari.Except_Element_From_Vector(Entire_Element_Def, Free_Vector_List));
            // Both matrices use the reduced entire_Eq, so Z_Matrix and Free_Matrix have the same
            // rows, with columns for z and for c respectively.
            Z_Matrix = cal.make_coef_matrix(entire_Eq, Permuted_Vector);
            Free_Matrix = cal.make_coef_matrix(entire_Eq, Free_Vector_List);

            //ここまでで,無限のFreeが得られる

            List<List<String>> L_element = pari.GaussianElimination_from_gp(Z_Matrix, Free_Matrix, "-");

            // Multiplying G by the free-variable vector gives one expression per row of G, shown
            // as z_w in the window below.
            List<String> K_new = pari.MultiplyMatrix(L_element, Free_Vector_List);

            // It's will do check...
            dbg_window dw = new dbg_window(
                "z=\r\n" + cal.ToString(Permuted_Vector) +
                "c=\r\n" + cal.ToString(Free_Vector_List) +
                "M=\r\n" + cal.ToString(Z_Matrix, true) +
                "B=\r\n" + cal.ToString(Free_Matrix, true) +
                "G=\r\n" + cal.ToString(L_element, true) +
                "z_w=\r\n" + cal.ToString(K_new)
            );
            // The window is non-modal, so several result windows can stay open while the user
            // keeps working.
            dw.Show();
        }

        /// <summary>
        /// Like the resistor-free solver, but each resistor also contributes one free variable,
        /// either its voltage or its current. That choice comes from a spanning tree of the circuit
        /// graph, and the results are then reduced symbolically.
        /// </summary>
        private void Solve_If_R_Exists(Calculator.CalFile cf, String pari_gp, string tmp_path)
        {
            Calculator.gpCommunicator pari = new Calculator.gpCommunicator(pari_gp, tmp_path);

            //生の値の方程式を定義
            cal = new Calculator.CalCore(cf.Std_FSharp, cf.FSharp_Std);
            cal.build_eq_PD(cf.eq_Potential_Def);
            cal.build_eq_KCL(cf.eq_KCL);
            cal.build_eq_LAW(cf.eq_KVL_LAW);
            cal.node_element_List = cf.Node_List;

            // Mirrors the guard in Solve_if_NO_R_Exists: this path runs only when resistors exist.
            if (cf.R_List.Count == 0)
                return;

            List<String> Entire_Element_Def = cal.make_vector(cf.L_List, cf.C_List, cf.R_List, cf.E_List, cf.V_List, cf.I_List, cf.Node_List);
            //理想バッファを敷居に短絡吸収する方法を使用する.ベクトルの省略が可能になる

            //ここでのGNDは敷居サイズがGNDとなる.自由な2つのみが残る.
            //従来のGNDでは(n-1)Cr(k)が残るのに対して,こちらの手法では,(n-1)Cr(k-b)が得られる
            //得られるGNDベクトルの数の差はちょうど,理想バッファの数に相当する
            List<String> Entire_Free_Definition_of_Element = cal.make_vector_as_default_free(
                cf.L_List,
                cf.C_List,
                //E,V,L以外...Zベクトル
                cf.E_List,
                cf.V_List,
                cf.I_List,
                //GND
                cf.GND_List
            );

            List<eqLine> entire_Eq = new List<eqLine>();
            entire_Eq.AddRange(cal.eq_PD_List);
            entire_Eq.AddRange(cal.eq_KCL_List);

            //KVLは無いが...あったとしても右辺が0となるのでどのような組み合わせでも表現可能なので行列にする必要は無い
            List<List<string>> Entire_Coef_Matrix = cal.make_coef_matrix(entire_Eq, Entire_Element_Def);
            // text_A is cleared because DebugWrite appends progress lines to it during this run.
            text_A.Text = "";
            List<String> d_List = new List<string>();
            List<String> All_CoefR_combi = new List<string>();

            // The graph has one vertex per entry in Node_List and an edge per netlist component
            // mapped through node_map; KruskalMST returns the spanning-tree edges.
            CircuitGraph graph = new CircuitGraph();
            graph.V_total = cf.Node_List.Count;
            graph.Queue.AddComponents_netlist(cf.NetList, cf.node_map);
            List<Edge> mstEdges = KruskalMST.GetMST(graph);

            // Every resistor starts with its current as the free variable, and resistors that are
            // tree edges switch to their voltage. For resistors R1 and R2 with only R1 in the
            // tree, the values become v_R1 and i_R2.
            Dictionary<String, String> R_free_variable = new Dictionary<String, String>();
            for (int i = 0; i < cf.R_List.Count; i++)
            {
                // Dictionary.Add throws if R_List names the same resistor twice.
                R_free_variable.Add(cf.R_List[i], "i_" + cf.R_List[i]);
            }
            for (int i = 0; i < mstEdges.Count; i++)
            {
                if (mstEdges[i].type == Calculator.CalFile.terminal_components.Components.Resistor)
                {
                    R_free_variable[mstEdges[i].component_name] = "v_" + mstEdges[i].component_name;
                }
            }
            // d_List takes the chosen names in the dictionary's enumeration order; this order is
            // then reused as the column order of the resistor part of Free_Vector_List.
            foreach (KeyValuePair<string, string> p in R_free_variable)
            {
                d_List.Add(p.Value);
            }


            //GNDベクトル + Free_Rベクトル
            All_CoefR_combi.AddRange(Entire_Free_Definition_of_Element);
            All_CoefR_combi.AddRange(d_List);

            // If the default free variables plus d_List fail the IsFreeParams test on the full
            // coefficient matrix, a FormatException stops the method before any gp call.
            if (!Calculator.DotNetNumerics.IsFreeParams(Entire_Coef_Matrix, Entire_Element_Def, All_CoefR_combi))
            {
                throw new FormatException("フリーパラメータでありません。");
            }
            else
            {


                DebugWrite("フリーパラメータが決定...");
                // Same row reduction as in the resistor-free solver: drop the indexes gp reports,
                // highest first.
                List<int> garbages = new List<int>();
                pari.Build_FullRowRank(Entire_Coef_Matrix, garbages);
                garbages.Sort(delegate(int a, int b)
                {
                    return b - a;
                });


                for (int i = 0; i < garbages.Count; i++)
                {
                    entire_Eq.RemoveAt(garbages[i]);
                }

                List<String> Free_Vector_List = new List<string>();
                List<String> Free_Test_Vector = new List<string>();
                List<String> Permuted_Vector = new List<string>();
                List<String> Permuted_Test_Vector = new List<string>();
                List<List<String>> Z_Matrix = new List<List<string>>();
                List<List<String>> Free_Matrix = new List<List<string>>();
                //初期化では,この記述しかできない...
                Free_Vector_List.AddRange(Entire_Free_Definition_of_Element);
                Free_Vector_List.AddRange(d_List);
                Permuted_Vector.AddRange(pari.Except_Element_From_Vector(Entire_Element_Def, Free_Vector_List));
                Free_Test_Vector.AddRange(pari.Make_Not_Free_Variable_Vector(d_List));
                Permuted_Test_Vector.AddRange(pari.Except_Element_From_Vector(Permuted_Vector,Free_Test_Vector));

                Z_Matrix = cal.make_coef_matrix(entire_Eq, Permuted_Vector);
                Free_Matrix = cal.make_coef_matrix(entire_Eq, Free_Vector_List);
                // The "-" argument is passed to gp's elimination together with Z and the free
                // matrix; the result G is shown below in both spreadsheet and Mathematica form.
                List<List<String>> L_element = pari.GaussianElimination_from_gp(Z_Matrix, Free_Matrix, "-");

                DebugWrite("回路方定式のLFT分解が完了...");


                // The debug dump lists, in order: the full coefficient matrix, its column vector,
                // the Mathematica include text, the three raw equation sets, and G with its row
                // and column labels.
                StringBuilder output = new StringBuilder();
                output.AppendLine("****");
                output.AppendLine(cal.ToString(Entire_Coef_Matrix, true));
                output.AppendLine("****");
                output.AppendLine(cal.ToString(Entire_Element_Def));
                output.AppendLine("****");
                output.AppendLine(cf.inc_mathematica);
                output.AppendLine("***KVL/KCL/LAW ***");
                output.AppendLine(cal.ToString(cf.eq_Potential_Def));
                output.AppendLine(cal.ToString(cf.eq_KCL));
                output.AppendLine(cal.ToString(cf.eq_KVL_LAW));
                output.AppendLine("***KVL/KCL Matrix ***");
                output.AppendLine(Calculator.Utility.ToExcel_fromMatrix(L_element, Permuted_Vector, Free_Vector_List) + "\r\n" + Calculator.Utility.Mathematica_MatrixForm(L_element,true));

                dbg_window dw = new dbg_window(output.ToString());
                dw.Show();
                
                //ここまでの記述で,パラメータを選ぶことができる
                DebugWrite("回路方程式の解を算出の準備(1/2)");
                //まず,依存ベクトルはフリーの1次結合で表現される.

                //依存パラメータの1次結合...
                string number_string1 = pari.cmd_to_GP(pari.tmp_Full_Path, "G*C", String.Format("G={0};C={1};", pari.toGPMatrix(L_element, false), pari.toGPMatrix(Free_Vector_List, false)));
                //ひとまず,依存変数と自由変数を行列から再构成する
                List<String> num_parsed1 = pari.VectorParserfromGP(number_string1);
                List<Expression> exs1 = new List<Expression>();
                for (int i = 0; i < num_parsed1.Count; i++)
                {
                    // Underscores are removed before parsing, so a name like v_R1 becomes the
                    // symbol vR1. ParseOrUndefined yields Undefined instead of throwing for text
                    // it cannot parse.
                    exs1.Add(MathNet.Symbolics.Infix.ParseOrUndefined(num_parsed1[i].Replace("_", "")));
                }
                //exsは文字式の配列
                List<SymbolValue> makedOhms1 = cal.MakeCoeffByOhm(Free_Test_Vector, -1);
                // The values from MakeCoeffByOhm for Free_Test_Vector are applied to every parsed
                // expression before the recursive solve.
                exs1 = SU.ApplyEQs(exs1, makedOhms1);

                //resistorとして使われるベクトルを未知数として取り扱い方程式を解く
                DebugWrite("回路方程式の解を算出の準備(2/2)-uを代入");
                //vecはresistorとして使われたベクトルのみを記録
                List<SymbolValue> vec = new List<SymbolValue>();
                List<SymbolValue> rt = new List<SymbolValue>();

                bool solve_method = false;

                if (solve_method)
                {
                    exs1 = cal.RecursionToFirstResistance(exs1, Permuted_Vector, rt, vec, Permuted_Test_Vector.Count, (exs1.Count - 1));
                    cal.Represents_R_in_Free(exs1, ref rt);//RはFree e.g. R1=f(e1,e2...en) を生成
                    exs1 = SU.ApplyEQsBack(exs1, vec);
                    rt = SU.ApplyEQsBack(rt, vec);
                }
                else
                {
                    // The recursion works on the expressions from index Permuted_Test_Vector.Count
                    // up to the last one and collects results in rt. Represents_R_in_Free then
                    // updates rt through ref.
                    DebugWrite("回路方程式の解を算出中(1/2)...再帰");
                    exs1 = cal.RecursionToFirstResistance(exs1, Permuted_Vector, rt, Permuted_Test_Vector.Count, (exs1.Count - 1));
                    DebugWrite("回路方程式の解を算出中(2/2)...再帰");
                    cal.Represents_R_in_Free(exs1, ref rt);//RはFree e.g. R1=f(e1,e2...en) を生成
                }

                List<SymbolValue> makedOhms2 = cal.MakeCoeffByOhm(Free_Test_Vector, -1);
                // A second, fresh set of MakeCoeffByOhm values is rewritten using rt, so it
                // reflects the solved resistor relations.
                makedOhms2 = SU.ApplyEQs(ref makedOhms2, rt);

                StringBuilder output_answer = new StringBuilder();
                // The window shows three blocks, in order: the resistor relations rt, the
                // rewritten Ohm values, and each entry of Permuted_Test_Vector paired with its
                // expression.
                output_answer.AppendLine(SU.ViewEq(rt));
                output_answer.AppendLine(SU.ViewEq(makedOhms2));
                output_answer.AppendLine(SU.ViewEq(Permuted_Test_Vector, exs1));

                output_answer.AppendLine("TODO:C, Lの微分方程式");

                dbg_window dw2 = new dbg_window(output_answer.ToString());
                dw2.Show();
            }
        }

        void DebugWrite(String msg)
        {
            // DoEvents before and after the append lets each message appear while the calling
            // method is still blocking the UI thread.
            DoEvents();
            text_A.AppendText(msg + "\r\n");
            DoEvents();
        }

        /// <summary>
        /// Returns true when some resistor appears more than once among v_R and i_R names, for
        /// example both v_R1 and i_R1, or v_R1 twice. It returns false for an empty R_List.
        /// </summary>
        private bool CheckSameElement(Calculator.CalFile cf, string[] All_R_Combi)
        {
            for (int i = 0; i < cf.R_List.Count; i++)
            {
                int count = 0;
                foreach (String c_name in All_R_Combi)
                {
                    String v_r = "v_" + cf.R_List[i];
                    String i_r = "i_" + cf.R_List[i];
                    if (c_name == v_r || c_name == i_r)
                    {
                        count++;
                    }
                }

                if (count > 1)
                {
                    return true;
                }
            }

            return false;
        }

        private void Enable_Solver()
        {
            // Setting ItemsSource to null first makes the list rebuild its items even when the
            // same Node_List instance is assigned again.
            lst_gnd_select.ItemsSource = null;
            lst_gnd_select.ItemsSource = cf.Node_List;
        }

        private void Solve_depend_x()
        {
            // cols collects Symbol_List indexes for the i_ names of each I, E and L element, the
            // v_ names of each V and C element, and v_ of each selected ground node.
            string cols = "";
            string exs = "";
            string elmt;

            for (int i = 0; i < cf.I_List.Count; i++)
            {
                elmt = "i_" + cf.I_List[i];
                // A name missing from Symbol_List adds -1, and the later Symbol_List[values[i]]
                // lookup then throws ArgumentOutOfRangeException.
                cols += cf.Symbol_List.IndexOf(elmt) + ",";
                exs = exs + elmt + ",";
            }

            for (int j = 0; j < cf.V_List.Count; j++)
            {
                elmt = "v_" + cf.V_List[j];
                cols += cf.Symbol_List.IndexOf(elmt) + ",";
                exs = exs + elmt + ",";
            }

            for (int k = 0; k < cf.E_List.Count; k++)
            {
                elmt = "i_" + cf.E_List[k];
                cols += cf.Symbol_List.IndexOf(elmt) + ",";
                exs = exs + elmt + ",";
            }

            for (int l = 0; l < cf.L_List.Count; l++)
            {
                elmt = "i_" + cf.L_List[l];
                cols += cf.Symbol_List.IndexOf(elmt) + ",";
                exs = exs + elmt + ",";
            }

            for (int m = 0; m < cf.C_List.Count; m++)
            {
                elmt = "v_" + cf.C_List[m];
                cols += cf.Symbol_List.IndexOf(elmt) + ",";
                exs = exs + elmt + ",";
            }

            for (int n = 0; n < lst_gnd_select.SelectedItems.Count; n++)
            {
                cols += cf.Symbol_List.IndexOf("v_" + lst_gnd_select.SelectedItems[n]) + ",";
            }

            // Drops the trailing comma. If nothing was collected, cols is empty and Remove(-1)
            // throws ArgumentOutOfRangeException.
            cols = cols.Remove(cols.Count() - 1);

            // exs is rebuilt from the sorted indexes, so its order follows Symbol_List and not the
            // order of the loops above. For cols "5,2,7", values become 2,5,7 and exs names
            // Symbol_List entries 2, 5 and 7.
            exs = "";
            List<int> values = new List<int>();
            string[] vl = cols.Split(',');
            for (int i = 0; i < vl.Count(); i++)
            {
                values.Add(Convert.ToInt32(vl[i]));
            }

            // Ascending order, so that GetPariMatrix and GetPariMatrix_Take receive cols
            // (unsorted) while F follows sorted Symbol_List order.
            values.Sort(
            delegate(int a, int b)
            {
                return a - b;
            }
            );

            for (int i = 0; i < values.Count; i++)
            {
                exs = exs + cf.Symbol_List[values[i]] + ",";
            }

            exs = exs.Remove(exs.Count() - 1);

            Calculator.gpCommunicator pari = new Calculator.gpCommunicator(textBox3.Text, textBox2.Text);

            // The full-row-rank form is stored on cf.Matrix_A_RowFull and feeds both GP matrices
            // below.
            cf.Matrix_A_RowFull = pari.Build_FullRowRank(cf.Matrix_A);

            string cmd1 = pari.GetPariMatrix(cf.Matrix_A_RowFull, cols, "Ad");
            string cmd2 = pari.GetPariMatrix_Take(cf.Matrix_A_RowFull, cols, "Af");
            string cmd3 = pari.PariVector(exs, "F");
            // All three GP assignments are sent as one preamble for the formula in ans.
            string cmd = String.Format("{0};{1};{2};", cmd1, cmd2, cmd3);
            // -(AdᵀAd)⁻¹AdᵀAfF is the least-squares solution x of Ad x + Af F = 0. It needs AdᵀAd
            // to be invertible, that is, Ad must have full column rank, or GP cannot form the
            // inverse.
            string ans = "-(mattranspose(Ad)*Ad)^(-1) * mattranspose(Ad) * Af * F";

            // The GP exchange goes through tmp_path + tmp_det, so the temporary folder must be
            // writable.
            string num = pari.cmd_to_GP(pari.tmp_path + pari.tmp_det, ans, cmd);

            /**
             *  DEBUG 
             * let's check the display of the matrix.
             */
            string test_data = cal.ToString(cf.Matrix_A_RowFull, true);
            // The GP preambles are parsed back so the window shows the row-reduced matrix, Ad, Af,
            // F and the full symbol list side by side.
            test_data = test_data + "\r\n" + cal.ToString(pari.MatrixParserfromGP(cmd1), true);
            test_data = test_data + "\r\n" + cal.ToString(pari.MatrixParserfromGP(cmd2), true);
            test_data = test_data + "\r\n" + cal.ToString(pari.VectorParserfromGP(cmd3));
            test_data = test_data + "\r\n" + cal.ToString(cf.Symbol_List);
            dbg_window dw = new dbg_window(test_data);
            dw.Show();

            DataTable dt = new DataTable();
            // The three columns are added both to the grid, as text columns bound by column name,
            // and to the DataTable. btn_solve_depend_Click clears the grid columns first so
            // repeated solves do not stack them.
            string[] cls = { "Solution", "=", "_" };
            for (int i = 0; i < cls.Count(); i++)
            {
                matrix_view_in_solver.Columns.Add(new DataGridTextColumn { Header = cls[i], Binding = new Binding(cls[i]) });
                dt.Columns.Add(new DataColumn(cls[i], typeof(string)));
            }
            List<string> ind = new List<string>();
            // Each symbol named in exs is skipped, and the rest label the GP results in order.
            for (int i = 0; i < cf.Symbol_List.Count; i++)
            {
                if (exs.Split(',').Contains(cf.Symbol_List[i]))
                {
                    continue;
                }
                ind.Add(cf.Symbol_List[i]);
            }

            // Each GP result is labelled with the symbol at the same position in ind, so g must
            // not have more entries than ind.
            string[] g = pari.GetVectorList(num);

            for (int i = 0; i < g.Count(); i++)
            {
                DataRow dr = dt.NewRow();
                // Line breaks that GP puts inside long expressions are removed so each solution
                // fits in one grid cell.
                dr[0] = ind[i]; dr[1] = "="; dr[2] = g[i].Replace("\n","");
                dt.Rows.Add(dr);
            }

            matrix_view_in_solver.DataContext = dt;
        }



        /// <summary>
        /// Voltage-source path: several substitution rounds reduce the potential-difference and KCL
        /// equations. If the circuit has any C, L or E, a combined coefficient matrix is trimmed to
        /// full row rank, and gp produces A and B, which go into cal.rA and cal.rB and are
        /// displayed.
        /// </summary>
        private void Calculate_As_Vs_existed(Calculator.CalFile cf, String pari_gp, string tmp_path)
        {
            //N-1個の方程式は欠損している

            //手動で上記の,KCLにあるのとまったく同じN-1個の枝電圧を探して定義する.
            //具体的には,接地から順に左から手繰り寄せる貪欲法を使用し,分解する

            //生の値の方程式を定義
            cal = new Calculator.CalCore(cf.Std_FSharp, cf.FSharp_Std);
            cal.build_eq_PD(cf.eq_Potential_Def);
            cal.node_element_List = cf.Node_List;

            //与えられた構成列にある変数の数だけ回して,変数が1しかないものの左辺を定義に置き換える
            List<eqLine> tmp_eq_PD_List = (List<eqLine>)Calculator.DeepCopyUtils.DeepCopy(cal.eq_PD_List);

            foreach (String element_name in cal.node_element_List)
            {
                // For each node, the first equation that contains v_<node> is solved for it,
                // substituted into all the others, and removed. The indexes are taken from the
                // current list, so they stay valid as the list shrinks.
                List<_indexer> indexer = cal.findbyNameinEqList(tmp_eq_PD_List, "v_" + element_name);
                if (indexer.Count != 0)
                {
                    // termA_equals_any returns the equation rearranged around the given term.
                    // left[0].element is that variable's name and right is its expression, which
                    // substitute writes into every equation of the list.
                    eqLine solved = cal.termA_equals_any(tmp_eq_PD_List[indexer[0].i_eqList], new term("v_" + element_name, 1, "1"));
                    cal.substitute(ref tmp_eq_PD_List, solved.left[0].element, solved.right);
                    //右辺と左辺を書き換えて代入し替えたらその式は不要なので,タブごと消してあげる
                    tmp_eq_PD_List.RemoveAt(indexer[0].i_eqList);
                }
            }

            //この段階で,方程式の数が (ノードの数 - 理想バッファの数)になっていることが期待される
            cal.eq_PD_List = tmp_eq_PD_List;

            cal.build_eq_KCL(cf.eq_KCL);

            //「v_*」はすべて理想バッファと関連する枝の電圧で構成され、「i_*」は理想バッファ電圧に関連する、つまり,理想バッファの電流が与えられなければ定義されない...
            for (int i = 0; i < cf.V_List.Count; i++)
            {
                // findVsCurrentInKCLEq sets cal.vs_current_indexer, and only its first entry is
                // used. Each pass solves one KCL equation for that source current, substitutes it,
                // removes the equation, and deep-copies the shrunk list back so the next pass
                // searches the reduced set.
                cal.findVsCurrentInKCLEq(cal.eq_KCL_List, cf.V_List, i);

                List<eqLine> tmp_eq_KCL_List = (List<eqLine>)Calculator.DeepCopyUtils.DeepCopy(cal.eq_KCL_List);
                eqLine solved = cal.termA_equals_any(cal.eq_KCL_List[cal.vs_current_indexer[0].index[0].i_eqList], new term("i_" + cal.vs_current_indexer[0].element_name, 1, "1"));

                // cal.eq_KCL is overwritten on every pass, so after the loop it holds the equation
                // solved for the last voltage source.
                cal.eq_KCL = solved;
                cal.substitute(ref tmp_eq_KCL_List, solved.left[0].element, solved.right);
                //右辺と左辺を書き換えて代入し替えたらその式は不要なので,タブごと消してあげる
                tmp_eq_KCL_List.RemoveAt(cal.vs_current_indexer[0].index[0].i_eqList);
                cal.eq_KCL_List = (List<eqLine>)Calculator.DeepCopyUtils.DeepCopy(tmp_eq_KCL_List);
            }


            cal.build_eq_LAW(cf.eq_KVL_LAW);
            // findRInLAWEq fills cal.R_indexer. Each resistor law is solved for v_R and
            // substituted into the potential-difference copy; the law list itself is not changed.
            cal.findRInLAWEq(cal.eq_LAW_List, cf.R_List);


            List<eqLine> tmp_eq_PD_List2 = (List<eqLine>)Calculator.DeepCopyUtils.DeepCopy(cal.eq_PD_List);
            foreach (multi_element_indexer lawIndexer in cal.R_indexer)
            {
                eqLine solved = cal.termA_equals_any(cal.eq_LAW_List[lawIndexer.index[0].i_eqList], new term("v_" + lawIndexer.element_name, 1, "1"));
                cal.substitute(ref tmp_eq_PD_List2, solved.left[0].element, solved.right);
            }

            cal.eq_PD_List = tmp_eq_PD_List2;
            //最後にKCLのリストから,接続されているすべてのRを探し出し,右辺をRで与えて,左辺と置き換えて,方程式を簡潔にしていく...これが,完了したら計算指示が可能である
            List<eqLine> tmp_eq_KCL_List2 = (List<eqLine>)Calculator.DeepCopyUtils.DeepCopy(cal.eq_KCL_List);
            List<eqLine> tmp_eq_PD_List3 = (List<eqLine>)Calculator.DeepCopyUtils.DeepCopy(cal.eq_PD_List);


            // The indexes of KCL equations used for substitution are only recorded during the
            // loop. Removing them right away would shift the indexes that findbyNameinEqList
            // returns for later resistors.
            List<int> tmp_Indexs_of_Using_to_remove = new List<int>();
            //ここからは補償定理
            foreach (String Rel in cf.R_List)
            {
                List<_indexer> tmp_eqKCLlist = cal.findbyNameinEqList(tmp_eq_KCL_List2, "i_" + Rel);
                if (tmp_eqKCLlist.Count != 0)
                {
                    int i_Calc_from_eqInList = tmp_eqKCLlist[0].i_eqList;
                    eqLine solved = cal.termA_equals_any(tmp_eq_KCL_List2[i_Calc_from_eqInList], new term("i_" + Rel, 1, "1"));

                    tmp_Indexs_of_Using_to_remove.Add(tmp_eqKCLlist[0].i_eqList);

                    cal.substitute(ref tmp_eq_PD_List3, solved.left[0].element, solved.right);
                    cal.substitute(ref tmp_eq_KCL_List2, solved.left[0].element, solved.right);
                }
            }
            // Keeps every KCL equation whose index was not recorded above, in the original order.
            List<eqLine> Done_eq_KCL_List = new List<eqLine>();
            for (int i = 0; i < tmp_eq_KCL_List2.Count; i++)
            {
                if (cal.indexInlist(tmp_Indexs_of_Using_to_remove, i))
                    continue;
                Done_eq_KCL_List.Add(tmp_eq_KCL_List2[i]);
            }

            cal.eq_KCL_List = Done_eq_KCL_List;

            cal.eq_PD_List = tmp_eq_PD_List3;

            //L,E情報が無いならここまで.
            if (cf.C_List.Count == 0 && cf.L_List.Count == 0 && cf.E_List.Count == 0)
            {
                return;
            }

            List<eqLine> el = new List<eqLine>();
            el.AddRange(cal.eq_PD_List);
            el.AddRange(cal.eq_KCL_List);

            //Iは存在しない...無視
            List<List<string>> X_coef_matrices = cal.make_coef_matrix(el, cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List, 0, false));
            List<List<string>> U_coef_matrices = cal.make_coef_matrix(el, cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List, 1, false));
            List<List<string>> V_coef_matrices = cal.make_coef_matrix(el, cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List, 2, false));

            //上記の行列を統合が最初に行われる.
            List<List<string>> Combine_Coef_Mat = cal.combine_3matrices(X_coef_matrices, U_coef_matrices, V_coef_matrices);

            Calculator.gpCommunicator pari = new Calculator.gpCommunicator(pari_gp, tmp_path);

            //ランクを計算
            List<List<String>> Combine_Coef_Mat_Matrix = (List<List<string>>)Calculator.DeepCopyUtils.DeepCopy(Combine_Coef_Mat);
            // When the rows exceed the rank, the loop repeatedly deletes the first row whose
            // removal keeps the rank unchanged, until the row count equals the rank. Five rows of
            // rank 3 lose two rows, and each check costs one gp call.
            if (Combine_Coef_Mat.Count != pari.getRank(Combine_Coef_Mat))
            {
                //フルランクの行だけ残す
                int GuessRank_combine_Coef_Mat = pari.getRank(Combine_Coef_Mat_Matrix);
                do
                {
                    for (int i = 0; i < Combine_Coef_Mat_Matrix.Count; i++)
                    {
                        // Getridof supplies the matrix without row i for the test, so the
                        // candidate row is deleted only after its removal is known to keep the
                        // rank.
                        if (GuessRank_combine_Coef_Mat == pari.getRank(cal.Getridof(Combine_Coef_Mat_Matrix, i)))
                        {
                            Combine_Coef_Mat_Matrix.RemoveAt(i); break;
                        }
                    }
                } while (Combine_Coef_Mat_Matrix.Count != GuessRank_combine_Coef_Mat);
            }

            // The vectors are rebuilt with the same arguments as the matrix columns, so their
            // counts give the correct split points for ExtractFromMatrix.
            List<String> X_Vector = cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List, 0, false);
            List<String> U_Vector = cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List, 1, false);
            List<String> V_Vector = cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List, 2, false);

            X_coef_matrices = cal.ExtractFromMatrix(Combine_Coef_Mat_Matrix, 0, X_Vector.Count);
            U_coef_matrices = cal.ExtractFromMatrix(Combine_Coef_Mat_Matrix, X_Vector.Count, U_Vector.Count);
            V_coef_matrices = cal.ExtractFromMatrix(Combine_Coef_Mat_Matrix, X_Vector.Count + U_Vector.Count, V_Vector.Count);

            // This overload returns gp's answer as text, and the parsed entries are later handed
            // to toGPSolve_xdot_equals.
            string number_string = pari.toGPSolve(X_coef_matrices, U_coef_matrices, V_coef_matrices, X_Vector, U_Vector, V_Vector);
            List<string> num_parsed = pari.VectorParserfromGP(number_string);

            // The mode-1 vector is shown in text_x and counted as x, and the mode-2 vector is
            // shown in text_u and counted as u. Each line break is quadrupled so the names line up
            // with the rows of A and B.
            text_x.Text = "\r\n" + cal.ToString(U_Vector).Replace("\r\n", "\r\n\r\n\r\n\r\n");
            text_u.Text = "\r\n" + cal.ToString(V_Vector).Replace("\r\n", "\r\n\r\n\r\n\r\n");
            List<List<string>> Z_Matrix_tmp = cal.make_CoefMatrix_of_Z(cf.L_List, cf.C_List, cf.E_List, X_Vector);

            string A_Mat = "";
            string B_Mat = "";

            //どのコイルが依存変数を持つのかが分からない状態で行列演算を済ませて,y'=Ax+Buを求めるのは不可能...
            pari.toGPSolve(X_coef_matrices, U_coef_matrices, V_coef_matrices, ref A_Mat, ref B_Mat);

            A_Mat = Cleanup_Mat(A_Mat);
            B_Mat = Cleanup_Mat(B_Mat);
            num_parsed = Cleanup_Mat(num_parsed);
            pari.toGPSolve_xdot_equals(Z_Matrix_tmp, num_parsed, ref A_Mat, ref B_Mat);


            // The cleaned gp text is parsed into row lists; these become the shared results read
            // by every export handler.
            cal.rA = pari.MatrixParserfromGP(Cleanup_Mat(A_Mat));
            cal.rB = pari.MatrixParserfromGP(Cleanup_Mat(B_Mat));



            text_A.Text = cal.ToString(cal.rA, true, true);
            text_b.Text = cal.ToString(cal.rB, true, true);

            // rA[0] and rB[0] require at least one row each; the labels show rows × columns.
            lblA.Content = String.Format("A({0} × {1})", cal.rA.Count, cal.rA[0].Count);
            lblb.Content = String.Format("b({0} × {1})", cal.rB.Count, cal.rB[0].Count);
            lblu.Content = String.Format("u({0} × 1)", V_Vector.Count);
            lblx.Content = String.Format("x({0} × 1)", U_Vector.Count);
        }

        /// <summary>
        /// Current-source path: the same overall flow as the voltage-source method. It also first
        /// removes zero-current nodes, retries equations whose node term cancels, solves for the
        /// voltage of one current source, and builds the U and V blocks from I_List using modes 1
        /// and 3.
        /// </summary>
        private void Calculate_As_Is_existed(Calculator.CalFile cf, String pari_gp, string tmp_path)
        {
            //N-1個の方程式は欠損している


            //手動で上記の,KCLにあるのとまったく同じN-1個の枝電圧を探して定義する.
            //具体的には,接地から順に左から手繰り寄せる貪欲法を使用し,分解する

            //生の値の方程式を定義
            cal = new Calculator.CalCore(cf.Std_FSharp, cf.FSharp_Std);
            cal.build_eq_PD(cf.eq_Potential_Def);
            cal.node_element_List = cf.Node_List;

            // The node list from findSingleNodebyNameinEqList(true) is filtered by
            // already_substituted_node before any equation is rewritten.
            List<_node_indexer> zero_current_Indexer = cal.findSingleNodebyNameinEqList(true);

            //With zero current
            zero_current_Indexer = cal.already_substituted_node(zero_current_Indexer);




            List<eqLine> tmp_eq_PD_List = (List<eqLine>)Calculator.DeepCopyUtils.DeepCopy(cal.eq_PD_List);
            List<eqLine> tmp_eq_PD_List_new = new List<eqLine>();

            // Each listed equation is replaced in place by its solved form and substituted into
            // the rest. It is only excluded afterwards, so the stored indexes keep pointing at the
            // right equations.
            for (int i = 0; i < zero_current_Indexer.Count; i++)
            {
                eqLine solved = cal.termA_equals_any(tmp_eq_PD_List[zero_current_Indexer[i].i_eqList], 
                        new term("v_" + zero_current_Indexer[i].node_name, 1, "1"));
                tmp_eq_PD_List[zero_current_Indexer[i].i_eqList] = solved;
                cal.substitute(ref tmp_eq_PD_List, solved.left[0].element, solved.right);
            }

            for (int i = 0; i < tmp_eq_PD_List.Count; i++)
            {
                if (cal.nodeindexInlist(zero_current_Indexer, i))
                    continue;
                tmp_eq_PD_List_new.Add(tmp_eq_PD_List[i]);
            }

            List<int> reduced_nodes = new List<int>();//削除対象
            List<eqLine> filled_eq = new List<eqLine>();


            // Node names are taken from node_element_List starting at position
            // zero_current_Indexer.Count; the loop visits only the entries after that many.
            for (int i = 0; i < (cal.node_element_List.Count - zero_current_Indexer.Count); i++)
            {
                List<_indexer> node_indexer =
                    cal.findbyNameinEqList(tmp_eq_PD_List_new, "v_" + cal.node_element_List[zero_current_Indexer.Count + i]);
                if (node_indexer.Count != 0)
                {
                    eqLine solved = cal.termA_equals_any(tmp_eq_PD_List_new[node_indexer[0].i_eqList],
                        new term("v_" + cal.node_element_List[zero_current_Indexer.Count + i], 1, "1"));

                    // When the term cancels out of both sides, the equation is rebuilt without
                    // that node's voltage and the same node is examined again via i--. The loop
                    // only terminates if can_cancel eventually stops reporting a cancellable
                    // pair.
                    if (solved.left.Count == 0 && solved.right.Count == 0)
                    {

                        // findbyNameinEqList, given the equation and its index, returns the places
                        // where the node voltage occurs. A count other than 2 shows "ERROR" but
                        // does not stop the loop.
                        List<_indexer> critical =
                            cal.findbyNameinEqList("v_" + cal.node_element_List[zero_current_Indexer.Count + i],
                            tmp_eq_PD_List_new[node_indexer[0].i_eqList], node_indexer[0].i_eqList);
                        if (critical.Count != 2)
                        {
                            MessageBox.Show("ERROR");
                            //トポロジ的にありえない...
                            // R-左-R-左-左-...-R-左-R は存在しない...?!
                        }
                        if (cal.can_cancel(tmp_eq_PD_List_new, critical))
                        {
                            // fraction is the same equation with every term of this node's voltage
                            // removed from both sides, and it replaces the original in the list.
                            eqLine fraction = new eqLine();
                            //update_eq
                            for (int i2 = 0; i2 < tmp_eq_PD_List_new[node_indexer[0].i_eqList].left.Count; i2++)
                            {
                                if (("v_" + cal.node_element_List[zero_current_Indexer.Count + i]) != tmp_eq_PD_List_new[node_indexer[0].i_eqList].left[i2].element)
                                {
                                    fraction.left.Add(tmp_eq_PD_List_new[node_indexer[0].i_eqList].left[i2]);
                                }
                            }
                            for (int i2 = 0; i2 < tmp_eq_PD_List_new[node_indexer[0].i_eqList].right.Count; i2++)
                            {
                                if (("v_" + cal.node_element_List[zero_current_Indexer.Count + i]) != tmp_eq_PD_List_new[node_indexer[0].i_eqList].right[i2].element)
                                {
                                    fraction.right.Add(tmp_eq_PD_List_new[node_indexer[0].i_eqList].right[i2]);
                                }
                            }
                            tmp_eq_PD_List_new[node_indexer[0].i_eqList] = fraction;
                            //同じ節点をもう一度調べる
                            i--;
                            continue;
                        }
                    }


                    // The solved node is substituted everywhere, and its equation index is
                    // recorded for exclusion after the loop rather than removed now, which keeps
                    // later indexes valid.
                    cal.substitute(ref tmp_eq_PD_List_new, solved.left[0].element, solved.right);
                    reduced_nodes.Add(node_indexer[0].i_eqList);
                }
            }



            for (int i = 0; i < tmp_eq_PD_List_new.Count; i++)
            {
                if (cal.indexInlist(reduced_nodes, i))
                    continue;
                filled_eq.Add(tmp_eq_PD_List_new[i]);
            }

            //この段階で,方程式の数が (ノードの数 - 理想バッファの数)になっていることが期待される
            cal.eq_PD_List = filled_eq;
            cal.build_eq_KCL(cf.eq_KCL);

            // findIsVoltageInKCLEq searches the potential-difference equations and fills the same
            // vs_current_indexer field used by the voltage-source path. Only its first entry is
            // used, so one current source is eliminated here.
            cal.findIsVoltageInKCLEq(cal.eq_PD_List, cf.I_List);

            List<eqLine> tmp_eq_PD_List2 = (List<eqLine>)Calculator.DeepCopyUtils.DeepCopy(cal.eq_PD_List);

            eqLine solved_source = cal.termA_equals_any(cal.eq_PD_List[cal.vs_current_indexer[0].index[0].i_eqList],
                new term("v_" + cal.vs_current_indexer[0].element_name, 1, "1"));

            // The equation solved for the source voltage is kept in cal.eq_KCL, and the equation
            // it came from is then removed from the list.
            cal.eq_KCL = solved_source;
            cal.substitute(ref tmp_eq_PD_List2, solved_source.left[0].element, solved_source.right);
            //右辺と左辺を書き換えて代入し替えたらその式は不要なので,タブごと消してあげる
            tmp_eq_PD_List2.RemoveAt(cal.vs_current_indexer[0].index[0].i_eqList);
            cal.eq_PD_List = tmp_eq_PD_List2;

            cal.build_eq_LAW(cf.eq_KVL_LAW);
            cal.findRInLAWEq(cal.eq_LAW_List, cf.R_List);
            List<eqLine> tmp_eq_PD_List2_2 = (List<eqLine>)Calculator.DeepCopyUtils.DeepCopy(cal.eq_PD_List);

            // Same resistor-law substitution as in the voltage-source path: v_R from each law is
            // written into the potential-difference equations.
            foreach (multi_element_indexer lawIndexer in cal.R_indexer)
            {
                eqLine solved = cal.termA_equals_any(cal.eq_LAW_List[lawIndexer.index[0].i_eqList], new term("v_" + lawIndexer.element_name, 1, "1"));
                cal.substitute(ref tmp_eq_PD_List2_2, solved.left[0].element, solved.right);
            }

            cal.eq_PD_List = tmp_eq_PD_List2_2;



            //対象化
            List<eqLine> tmp_eq_PD_List3 = (List<eqLine>)Calculator.DeepCopyUtils.DeepCopy(cal.eq_PD_List);
            List<eqLine> tmp_eq_KCL_List3 = (List<eqLine>)Calculator.DeepCopyUtils.DeepCopy(cal.eq_KCL_List);
            List<int> tmp_Indexs_of_Using_to_remove = new List<int>();

            foreach (String Rel in cf.R_List)
            {
                // A resistor current with a single-term KCL equation is eliminated directly below.
                // Otherwise the while loop searches, retries after cancelling the term when
                // possible, and stops after one substitution or when no equation still contains
                // i_R.
                List<_indexer> current_scale3 = cal.findSingleCurrentbyNameinKCLeq(Rel);
                if (current_scale3.Count == 0)
                {
                    while (true)
                    {
                        List<_indexer> tmp_eqKCLlist3 = cal.findbyNameinEqList(tmp_eq_KCL_List3, "i_" + Rel);
                        if (tmp_eqKCLlist3.Count == 0)
                        {
                            break;
                        }

                        int i_Calc_from_eqInList3 = tmp_eqKCLlist3[0].i_eqList;
                        eqLine solved = cal.termA_equals_any(
                            tmp_eq_KCL_List3[i_Calc_from_eqInList3],
                            new term("i_" + Rel, 1, "1"));

                        if (solved.left.Count == 0 && solved.right.Count == 0)
                        {
                            List<_indexer> critical = cal.findbyNameinEqList(
                                "i_" + Rel,
                                tmp_eq_KCL_List3[i_Calc_from_eqInList3],
                                i_Calc_from_eqInList3);
                            if (critical.Count == 2 && cal.can_cancel(tmp_eq_KCL_List3, critical))
                            {
                                eqLine fraction = new eqLine();

                                for (int i = 0; i < tmp_eq_KCL_List3[i_Calc_from_eqInList3].left.Count; i++)
                                {
                                    if (("i_" + Rel) != tmp_eq_KCL_List3[i_Calc_from_eqInList3].left[i].element)
                                    {
                                        fraction.left.Add(tmp_eq_KCL_List3[i_Calc_from_eqInList3].left[i]);
                                    }
                                }
                                for (int i = 0; i < tmp_eq_KCL_List3[i_Calc_from_eqInList3].right.Count; i++)
                                {
                                    if (("i_" + Rel) != tmp_eq_KCL_List3[i_Calc_from_eqInList3].right[i].element)
                                    {
                                        fraction.right.Add(tmp_eq_KCL_List3[i_Calc_from_eqInList3].right[i]);
                                    }
                                }
                                tmp_eq_KCL_List3[i_Calc_from_eqInList3] = fraction;

                                // The rewritten equation no longer contains i_R, so the next
                                // search finds the next equation with that current, if any.
                                continue;
                            }
                            MessageBox.Show("ERROR");
                            //トポロジ的にありえない...
                            // R-左-R-左-左-...-R-左-R は存在しない...?!
                        }
                        // As in the voltage-source path, indexes are recorded now and the
                        // equations dropped after all resistors are processed.
                        tmp_Indexs_of_Using_to_remove.Add(tmp_eqKCLlist3[0].i_eqList);

                        cal.substitute(ref tmp_eq_PD_List3, solved.left[0].element, solved.right);
                        cal.substitute(ref tmp_eq_KCL_List3, solved.left[0].element, solved.right);

                        break;
                    }
                    continue;
                }

                eqLine solved_single = cal.termA_equals_any(
                    tmp_eq_KCL_List3[current_scale3[0].i_eqList],
                    new term("i_" + Rel, 1, "1"));

                // A single-term equation is also recorded for removal and substituted into both
                // copies, matching the search branch.
                tmp_Indexs_of_Using_to_remove.Add(current_scale3[0].i_eqList);

                cal.substitute(ref tmp_eq_PD_List3, solved_single.left[0].element, solved_single.right);
                cal.substitute(ref tmp_eq_KCL_List3, solved_single.left[0].element, solved_single.right);

            }

            List<eqLine> Done_eq_KCL_List = new List<eqLine>();
            for (int i = 0; i < tmp_eq_KCL_List3.Count; i++)
            {
                if (cal.indexInlist(tmp_Indexs_of_Using_to_remove, i)) continue;
                Done_eq_KCL_List.Add(tmp_eq_KCL_List3[i]);
            }

            cal.eq_KCL_List = Done_eq_KCL_List;

            cal.eq_PD_List = tmp_eq_PD_List3;

            //ここまででフォーミング終了

            //L,E情報が無いならここまで.
            if (cf.C_List.Count == 0 && cf.L_List.Count == 0 && cf.E_List.Count == 0)
            {
                return;
            }


            //CとL行列を作る作業
            //電位差の定義が分数になってしまった箇所を修正...
            cal.eq_PD_List = cal.zero_equals(cal.eq_PD_List);

            List<eqLine> el = new List<eqLine>();
            el.AddRange(cal.eq_PD_List);
            el.AddRange(cal.eq_KCL_List);

            // Here the blocks use I_List with modes 0, 1 and 3, and the later vectors must use the
            // same arguments so the column counts match.
            List<List<string>> X_coef_matrices = cal.make_coef_matrix(el, cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.I_List,0, false));
            List<List<string>> U_coef_matrices = cal.make_coef_matrix(el, cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.I_List,1, false));
            List<List<string>> V_coef_matrices = cal.make_coef_matrix(el, cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.I_List,3, false));

            //上記の行列を統合が最初に行われる.
            List<List<string>> Combine_Coef_Mat = cal.combine_3matrices(X_coef_matrices, U_coef_matrices, V_coef_matrices);

            Calculator.gpCommunicator pari = new Calculator.gpCommunicator(pari_gp, tmp_path);


            List<List<String>> Combine_Coef_Mat_Matrix = (List<List<string>>)Calculator.DeepCopyUtils.DeepCopy(Combine_Coef_Mat);
            // The row-rank trimming is the same as in the voltage-source path: drop the first row
            // that keeps the rank, and repeat until the rows equal the rank.
            if (Combine_Coef_Mat.Count != pari.getRank(Combine_Coef_Mat))
            {
                int GuessRank_combine_Coef_Mat = pari.getRank(Combine_Coef_Mat_Matrix);
                do
                {
                    for (int i = 0; i < Combine_Coef_Mat_Matrix.Count; i++)
                    {
                        if (GuessRank_combine_Coef_Mat == pari.getRank(cal.Getridof(Combine_Coef_Mat_Matrix, i)))
                        {
                            Combine_Coef_Mat_Matrix.RemoveAt(i); break;
                        }
                    }
                } while (Combine_Coef_Mat_Matrix.Count != GuessRank_combine_Coef_Mat);
            }

            List<String> X_Vector = cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.I_List,0, false);
            List<String> U_Vector = cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.I_List,1, false);
            List<String> V_Vector = cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.I_List,3, false);
            X_coef_matrices = cal.ExtractFromMatrix(Combine_Coef_Mat_Matrix, 0, X_Vector.Count);
            U_coef_matrices = cal.ExtractFromMatrix(Combine_Coef_Mat_Matrix, X_Vector.Count, U_Vector.Count);
            V_coef_matrices = cal.ExtractFromMatrix(Combine_Coef_Mat_Matrix, X_Vector.Count + U_Vector.Count, V_Vector.Count);

            // From here on the steps mirror the voltage-source method: solve, clean the gp text,
            // update it with the Z matrix, parse it into rA and rB, and label the dimensions.
            string number_string = pari.toGPSolve(X_coef_matrices, U_coef_matrices, V_coef_matrices, X_Vector, U_Vector, V_Vector);
            List<string> num_parsed = pari.VectorParserfromGP(number_string);

            text_x.Text = "\r\n" + cal.ToString(U_Vector).Replace("\r\n", "\r\n\r\n\r\n\r\n");
            text_u.Text = "\r\n" + cal.ToString(V_Vector).Replace("\r\n", "\r\n\r\n\r\n\r\n");
            List<List<string>> Z_Matrix_tmp = cal.make_CoefMatrix_of_Z(cf.L_List, cf.C_List, cf.E_List, X_Vector);

            string A_Mat = "";
            string B_Mat = "";

            pari.toGPSolve(X_coef_matrices, U_coef_matrices, V_coef_matrices, ref A_Mat, ref B_Mat);

            A_Mat = Cleanup_Mat(A_Mat);
            B_Mat = Cleanup_Mat(B_Mat);
            num_parsed = Cleanup_Mat(num_parsed);
            pari.toGPSolve_xdot_equals(Z_Matrix_tmp, num_parsed, ref A_Mat, ref B_Mat);


            cal.rA = pari.MatrixParserfromGP(Cleanup_Mat(A_Mat));
            cal.rB = pari.MatrixParserfromGP(Cleanup_Mat(B_Mat));



            text_A.Text = cal.ToString(cal.rA, true, true);
            text_b.Text = cal.ToString(cal.rB, true, true);

            lblA.Content = String.Format("A({0} × {1})", cal.rA.Count, cal.rA[0].Count);
            lblb.Content = String.Format("b({0} × {1})", cal.rB.Count, cal.rB[0].Count);
            lblu.Content = String.Format("u({0} × 1)", V_Vector.Count);
            lblx.Content = String.Format("x({0} × 1)", U_Vector.Count);
        }

        /// <summary>
        /// Only a single-entry list is cleaned. A list with more entries, or an empty list, is
        /// returned as given.
        /// </summary>
        private List<String> Cleanup_Mat(List<String> mat)
        {
            if (mat.Count != 1) return mat;
            return new List<string> { Cleanup_Mat(mat[0]) };


        }

        /// <summary>
        /// Strips line breaks, and when "Mat" occurs it also removes the first three characters.
        /// For example "Mat([1,2;3,4])" becomes "([1,2;3,4])", while "[1,2]" only loses its line
        /// breaks.
        /// </summary>
        private String Cleanup_Mat(String mat)
        {
            if (mat.IndexOf("Mat") != -1)
            {
                return mat.Remove(0, "Mat".Count()).Replace("\r", "").Replace("\n", "");
            }
            return mat.Replace("\r", "").Replace("\n", "");
        }

        private void updProgress(int value, string msg, int max = 4, bool visible = true)
        {
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Saves the four path boxes and the current window position on every close.
            saveConfig();
        }


        private void btn_matlab_Click(object sender, RoutedEventArgs e)
        {
            // pre_Matlab_Optimize_string is called with the element lists before any formatting
            // call, and the script is then built in sections: header, vectors, parameters,
            // matrices.
            Calculator.Utility.pre_Matlab_Optimize_string(cf.L_List, cf.R_List, cf.C_List, cf.E_List);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%");
            sb.AppendLine("% I analyzed " + textBox1.Text);
            sb.AppendLine("% Date: " + DateTime.Now);
            sb.AppendLine("% x' = A x + b u");
            sb.AppendLine("% Wasabi ... Version " + AssemblyVersion);
            sb.AppendLine("%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%");
            sb.AppendLine();
            sb.AppendLine("%%%%%%%%%%%%%%%%%%%%%%%%%%%%%This is Vectors Section%%%%%%%%%%%%%%%%%%%%%%%%%");
            sb.AppendLine();
            sb.AppendLine(Calculator.Utility.DisplayVector_MatlabForm(cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List,1, false), "x", true));
            // A u vector is written only when the circuit has voltage sources and no current
            // sources, or the reverse; with both kinds or neither, u is omitted.
            if (cf.V_List.Count > 0 && cf.I_List.Count == 0)
            {
                sb.AppendLine(Calculator.Utility.DisplayVector_MatlabForm(cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List,2, false), "u", true));
            }
            else if (cf.V_List.Count == 0 && cf.I_List.Count > 0)
            {
                sb.AppendLine(Calculator.Utility.DisplayVector_MatlabForm(cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.I_List,3, false), "u", true));
            }
            sb.AppendLine();
            sb.AppendLine("%%%%%%%%%%%%%%%%%%%%%%%%%%%%%This is Parameter Section%%%%%%%%%%%%%%%%%%%%%%%");
            sb.AppendLine();
            sb.AppendLine("% Resistors ");
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cf.R_List, true));
            sb.AppendLine("% Transformers ");
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cf.E_List, true));
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cal.make_mutual_List(cf.E_List), true));
            sb.AppendLine("% Capacitors ");
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cf.C_List, true));
            sb.AppendLine("% Inductors ");
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cf.L_List, true));

            sb.AppendLine();
            sb.AppendLine("%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%This is Matrices Section%%%%%%%%%%%%%%%%%%%%%%%%%");

            // A and B come from cal.rA and cal.rB of the last calculation, so this handler depends
            // on btn_do_Click having filled them.
            sb.AppendLine("A = " + Calculator.Utility.Matrix_MatlabForm(cal.rA, true));
            sb.AppendLine("B = " + Calculator.Utility.Matrix_MatlabForm(cal.rB, true));

            saveFileDialog(sb.ToString(), "MATLAB File | *.m");

            // The message variant depends on whether the netlist has inductors.
            ReplaceMsg(cf.L_List.Count != 0);
        }

        /// <summary>
        /// アセンブリのバージョンを取得
        /// </summary>
        public string AssemblyVersion
        {
            // The version is read from the executing assembly each time the property is used, and
            // appears in the MATLAB and Scilab headers.
            get
            {
                //バージョン取得
                Assembly myAssembly = System.Reflection.Assembly.GetExecutingAssembly();
                AssemblyName myAssemblyName = myAssembly.GetName();
                return myAssemblyName.Version.ToString();
            }
        }


        private void btn_mathematica_Click(object sender, RoutedEventArgs e)
        {
            StringBuilder sb = new StringBuilder();

            // Unlike the MATLAB and Scilab exports, the Mathematica text is shown in a copy window
            // rather than saved. The parameter section and the simulation lines are wrapped in (*
            // *) so pasting defines only A and B.
            Calculator.Utility.pre_Mathematica_Optimize_string(cf.L_List, cf.R_List, cf.C_List, cf.E_List);
            sb.AppendLine("A = " + Calculator.Utility.Mathematica_MatrixForm(cal.rA, true));
            sb.AppendLine("B = " + Calculator.Utility.Mathematica_MatrixForm(cal.rB, true));

            sb.AppendLine("(* x = Transpose[" + Calculator.Utility.Mathematica_MatrixForm(
                cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List, 1, false)
                ) + "] *)");
            if (cf.V_List.Count > 0 && cf.I_List.Count == 0)
            {
                sb.AppendLine("(* u = Transpose[" + Calculator.Utility.Mathematica_MatrixForm(
                    cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List, 2, false)
                    ) + "] *)");
            }
            else if (cf.V_List.Count == 0 && cf.I_List.Count > 0)
            {
                sb.AppendLine("(* u = Transpose[" + Calculator.Utility.Mathematica_MatrixForm(
                    cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.I_List, 3, false)
                    ) + "] *)");
            }
            sb.AppendLine("");
            sb.AppendLine("(*");
            sb.AppendLine("(* (* Resistors *) *)");
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cf.R_List, true));
            sb.AppendLine("(* (* Transformers *) *)");
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cf.E_List, true));
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cal.make_mutual_List(cf.E_List), true));
            sb.AppendLine("(* (* Capacitors *) *)");
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cf.C_List, true));
            sb.AppendLine("(* (* Inductors *) *)");
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cf.L_List, true));
            sb.AppendLine("*)");
            sb.AppendLine("");
            sb.AppendLine("(*");
            // Doubled braces are escaped by AppendFormat. With rA[0].Count = 3, this writes "sys =
            // StateSpaceModel[{A,B,IdentityMatrix[3]}]".
            sb.AppendFormat("sys = StateSpaceModel[{{A,B,IdentityMatrix[{0}]}}]", cal.rA[0].Count);
            sb.AppendLine(" ");
            sb.AppendLine("lsys = OutputResponse[sys, Sin[2 Pi 100 t],{t,0,2}];");
            sb.AppendLine("Plot[lsys,{t,0,2}]");
            sb.AppendLine("*)");

            frmCpy tex = new frmCpy(sb.ToString());
            tex.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            tex.Owner = this;
            tex.Show();

            ReplaceMsg(cf.L_List.Count != 0);
        }

        private void btn_tex_Click(object sender, RoutedEventArgs e)
        {
            Calculator.Utility.pre_Tex_Optimize_string(cf.L_List, cf.R_List, cf.C_List, cf.E_List);

            StringBuilder sb = new StringBuilder();
            //begin
            string be = "\\begin{equation}";
            string ed = "\\end{equation}";
            // The same twelve-placeholder template is used in both branches, differing only in the
            // source list and the u mode. With both or neither source kind, the copy window opens
            // empty.
            if (cf.V_List.Count > 0 && cf.I_List.Count == 0)
            {
                sb.AppendFormat("{0}\r\nA = {1}{2}\r\n{3}\r\nB = {4}{5}\r\n{6}\r\nx = {7}\r\n{8}\r\n{9}\r\nu = {10}\r\n{11}\r\n",
                    be,
                    Calculator.Utility.Matrix_TexForm(cal.rA), ed,
                    be,
                    Calculator.Utility.Matrix_TexForm(cal.rB), ed,
                    be,
                    Calculator.Utility.Matrix_TexForm(cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List, 1, true)), ed
                    , be,
                    Calculator.Utility.Matrix_TexForm(cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List, 2, true)), ed);
            }
            else if (cf.V_List.Count == 0 && cf.I_List.Count > 0)
            {
                sb.AppendFormat("{0}\r\nA = {1}{2}\r\n{3}\r\nB = {4}{5}\r\n{6}\r\nx = {7}\r\n{8}\r\n{9}\r\nu = {10}\r\n{11}\r\n",
                    be,
                    Calculator.Utility.Matrix_TexForm(cal.rA), ed,
                    be,
                    Calculator.Utility.Matrix_TexForm(cal.rB), ed,
                    be,
                    Calculator.Utility.Matrix_TexForm(cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.I_List,1, true)), ed
                    , be,
                    Calculator.Utility.Matrix_TexForm(cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.I_List,3, true)), ed);
            }

            frmCpy tex = new frmCpy(sb.ToString());
            tex.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            tex.Owner = this;
            tex.Show();

            ReplaceMsg(cf.L_List.Count != 0);
        }


        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The About box is modal; the blur stays until ShowDialog returns and is then cleared.
            BlurEffect eff = new BlurEffect();
            eff.Radius = 10; eff.KernelType = KernelType.Gaussian;

            this.MainGrid.Effect = eff;

            frmAbout frm = new frmAbout();
            frm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            frm.Owner = this;
            frm.ShowDialog();

            this.MainGrid.Effect = null;
        }

        private void btn_transfer_Click(object sender, RoutedEventArgs e)
        {
            // A one-state system is sent as scalars (L = s - A, C = 1) using cal.ToString. Larger
            // systems use GP matrices with matid of size rA.Count, and both compute C·L⁻¹·B, the
            // transfer function C(sI − A)⁻¹B.
            if (cal.rA.Count == 1)
            {

                Calculator.gpCommunicator pari = new Calculator.gpCommunicator(textBox3.Text, textBox2.Text);
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("A={0};B={1};", cal.ToString(cal.rA, true), cal.ToString(cal.rB, true));
                sb.AppendLine();
                sb.AppendFormat("L=s - A;C=1;", cal.rA.Count);
                sb.AppendLine();

                // The GP exchange file is placed in the working folder, which relies on textBox2
                // ending with a backslash.
                List<string> trans = pari.VectorParserfromGP(pari.cmd_to_GP(textBox2.Text + "transfer.txt", "C * L ^ (-1) * B", sb.ToString()));
                StringBuilder resultf = new StringBuilder();
                // An answer with no line breaks is shown as a whole. Otherwise each result line is
                // labelled with the matching line of the mode-1 vector, so the number of result
                // lines must not exceed the number of vector entries.
                string[] trans_split = cal.ToString(trans).Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (trans_split.Count() == 0)
                {
                    resultf.Append(cal.ToString(trans));
                }
                else
                {
                    List<String> u_vec = cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List,1, false);
                    string[] u_vec_split = cal.ToString(u_vec).Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < trans_split.Count(); i++)
                    {
                        resultf.AppendFormat("[***u=>{0}***]\r\n{1}\r\n\r\n", u_vec_split[i], trans_split[i]);
                    }

                }

                frmCpy tex = new frmCpy(resultf.ToString());
                tex.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                tex.Owner = this;
                tex.Show();
                this.lbl_msg_show.Content = "";
            }
            else
            {
                Calculator.gpCommunicator pari = new Calculator.gpCommunicator(textBox3.Text, textBox2.Text);
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("A={0};B={1};", pari.toGPMatrix(cal.rA, false), pari.toGPMatrix(cal.rB, false));
                sb.AppendLine();
                sb.AppendFormat("L=s*matid({0})- A;C=matid({0});", cal.rA.Count);
                sb.AppendLine();
                List<string> trans = pari.VectorParserfromGP(pari.cmd_to_GP(textBox2.Text + "transfer.txt", "C * L ^ (-1) * B", sb.ToString()));
                StringBuilder resultf = new StringBuilder();
                string[] trans_split = cal.ToString(trans).Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                if (trans_split.Count() == 0)
                {
                    resultf.Append(cal.ToString(trans));
                }
                else
                {
                    List<String> u_vec = cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List,1, false);
                    string[] u_vec_split = cal.ToString(u_vec).Split(new String[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    for (int i = 0; i < trans_split.Count(); i++)
                    {
                        resultf.AppendFormat("[***u=>{0}***]\r\n{1}\r\n\r\n", u_vec_split[i], trans_split[i]);
                    }

                }

                frmCpy tex = new frmCpy(resultf.ToString());
                tex.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                tex.Owner = this;
                tex.Show();
                this.lbl_msg_show.Content = "";
            }
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Replace changes every ".net" in the path, so "C:\w\amp.net" becomes
                // "C:\w\amp.asc". A folder name containing ".net" would be changed too.
                string asc = textBox1.Text.Replace(".net", ".asc");

                if (File.Exists(asc))
                {
                    frmAscView frm = new frmAscView(asc);
                    frm.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    frm.Owner = this;
                    frm.Show();
                }
                else
                {
                    //画面ぼかし
                    BlurEF();
                    MessageBox.Show(String.Format("{0} does not exist.", asc));
                    //画面ぼかし終了
                    this.MainGrid.Effect = null;
                }
            }
            catch (Exception ex)
            {
                // Errors while opening the viewer are only reported; the main window state is not
                // changed.
                MessageBox.Show("Error:\r\n" + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
            }



        }

        /// <summary>
        /// 閉じるボタン
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_minimize_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = WindowState.Minimized;
        }

        private void btn_maxiimize_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between Maximized and Normal.
            if (this.WindowState == WindowState.Normal)
            {
                this.WindowState = WindowState.Maximized;
            }
            else
            {
                this.WindowState = WindowState.Normal;
            }
        }

        /// <summary>
        /// E-を-Lに
        /// </summary>
        private void ReplaceMsg(bool LTMODE = false)
        {
            // The LT wording is chosen when the caller reports inductors in the netlist.
            if (LTMODE)
            {
                lbl_msg_show.Content = "Wasabi replaced E* with LT* \r\n in your saved file or copy.";
            }
            else
            {
                lbl_msg_show.Content = "Wasabi replaced E* with L* \r\n in your saved file or copy.";
            }

            SolidColorBrush bru = new SolidColorBrush();
            bru.Color = Colors.White;
            lbl_msg_show.Foreground = bru;

            //NameScopeを,ほんとは無い名前空間とマージすることでRegisterしている
            NameScope.SetNameScope(this, new NameScope());
            this.RegisterName("lbl_msg_Brush", bru);

            //色変化用アニメーションの指定
            ColorAnimation animation = new ColorAnimation();
            // The brush color fades from Transparent to Black over 3 seconds. The storyboard
            // repeats this three times and HoldEnd then leaves the text black.
            animation.From = Colors.Transparent;
            animation.To = Colors.Black;
            animation.Duration = new Duration(TimeSpan.FromSeconds(3));

            Storyboard.SetTargetProperty(animation, new PropertyPath(SolidColorBrush.ColorProperty));
            Storyboard.SetTargetName(animation, "lbl_msg_Brush");

            Storyboard sb = new Storyboard();
            sb.RepeatBehavior = new RepeatBehavior(3);
            sb.FillBehavior = FillBehavior.HoldEnd;
            sb.Children.Add(animation);

            // Begin(this) resolves the target name "lbl_msg_Brush" in the scope just attached to
            // the window.
            sb.Begin(this);
        }

        /// <summary>
        /// ブラー処理
        /// </summary>
        private void BlurEF()
        {
            BlurEffect eff = new BlurEffect();
            eff.Radius = 10; eff.KernelType = KernelType.Gaussian;
            // A radius-10 Gaussian blur on MainGrid marks that a modal dialog or message box is
            // open; the validation paths clear it by setting Effect to null directly.
            this.MainGrid.Effect = eff;
        }
        /// <summary>
        /// ブラー終了処理
        /// </summary>
        private void unBlurEF()
        {
            this.MainGrid.Effect = null;
        }

        private void btn_scilab_Click(object sender, RoutedEventArgs e)
        {
            // Builds the same layout as the MATLAB export with // headers. The % comment markers
            // in the vector text are turned into //, and the file is saved as .sce.
            Calculator.Utility.pre_Matlab_Optimize_string(cf.L_List, cf.R_List, cf.C_List, cf.E_List);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("//////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////");
            sb.AppendLine("// I analyzed " + textBox1.Text);
            sb.AppendLine("// Date: " + DateTime.Now);
            sb.AppendLine("// x' = A x + b u");
            sb.AppendLine("// Wasabi ... Version " + AssemblyVersion);
            sb.AppendLine("//////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////////");
            sb.AppendLine();
            sb.AppendLine("//////////////////////////////////////////////////////////This is Vectors Section//////////////////////////////////////////////////");
            sb.AppendLine();
            sb.AppendLine(Calculator.Utility.DisplayVector_MatlabForm(cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List,1, false), "x", true).Replace("%", "//"));
            if (cf.V_List.Count > 0 && cf.I_List.Count == 0)
            {
                sb.AppendLine(Calculator.Utility.DisplayVector_MatlabForm(cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.V_List,2, false), "u", true).Replace("%", "//"));
            }
            else if (cf.V_List.Count == 0 && cf.I_List.Count > 0)
            {
                sb.AppendLine(Calculator.Utility.DisplayVector_MatlabForm(cal.make_vector(cf.L_List, cf.C_List, cf.E_List, cf.I_List,3, false), "u", true).Replace("%", "//"));
            }
            sb.AppendLine();
            sb.AppendLine("//////////////////////////////////////////////////////////This is Parameter Section//////////////////////////////////////////////");
            sb.AppendLine();
            sb.AppendLine("// Resistors ");
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cf.R_List, true));
            sb.AppendLine("// Transformers ");
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cf.E_List, true));
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cal.make_mutual_List(cf.E_List), true));
            sb.AppendLine("// Capacitors ");
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cf.C_List, true));
            sb.AppendLine("// Inductors ");
            sb.AppendLine(Calculator.Utility.Parameter_MatlabForm(cf.L_List, true));

            sb.AppendLine();
            sb.AppendLine("////////////////////////////////////////////////////////////This is Matrices Section//////////////////////////////////////////////////");
            sb.AppendLine("A = " + Calculator.Utility.Matrix_MatlabForm(cal.rA, true));
            sb.AppendLine("B = " + Calculator.Utility.Matrix_MatlabForm(cal.rB, true));

            saveFileDialog(sb.ToString(), "Scilab File | *.sce");

            ReplaceMsg(cf.L_List.Count != 0);
        }

        /// <summary>
        /// 選択された節点を接地として,依存変数を求める
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btn_solve_depend_Click(object sender, RoutedEventArgs e)
        {
            if (lst_gnd_select.SelectedItems.Count == -1)
            {
                return;
            }
            // Clearing the DataContext and the columns first means Solve_depend_x starts from an
            // empty grid and adds its three columns exactly once.
            matrix_view_in_solver.DataContext = null;
            matrix_view_in_solver.Columns.Clear();
            Solve_depend_x();
        }


    }
}

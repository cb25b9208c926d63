/*
 * Tests the support code the jobs use, driving each piece on small inputs with known answers. It
 * parses PARI/GP results into nested string lists and writes such lists back as GP text, and
 * checks rank, determinant and failure handling through gp. It also checks Maxima simplification,
 * the numeric free-parameter rank test, column removal, a spanning tree built from a SPICE
 * netlist, and deep copies of parsed equations. Each test takes its gp bridge and temporary paths
 * from a Folder fixture, and the M and L helpers imported from JobTests build the expected values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Calculator;
using Xunit;
using static Wasabi.Tests.JobTests;

namespace Wasabi.Tests
{
    /// <summary>
    /// The rules of the PARI/GP and Maxima bridges, the numeric rank checks, the spanning tree and
    /// the deep copy that the jobs rest on.
    /// </summary>
    public class SupportTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own Folder, and
        /// Dispose releases it afterwards.
        /// </summary>
        readonly Folder folder = new Folder();

        public void Dispose()
        {
            folder.Dispose();
        }

        [Fact]
        public void gp_results_are_parsed_into_matrices_and_vectors()
        {
            var gp = folder.Gp;

            Assert.Equal(M("-R1/L1, -1/L1", " 1/C1, 0"), gp.MatrixParserfromGP("[-R1/L1, -1/L1; 1/C1, 0]"));
            Assert.Equal(M("(-1/R1)"), gp.MatrixParserfromGP("Mat(-1/R1)".Remove(0, 3)));
            // The expected " b" shows that the text after each semicolon keeps its leading space.
            Assert.Equal(L("a", " b"), gp.VectorParserfromGP("[a; b]"));
            // Empty input gives an empty list rather than one empty element.
            Assert.Empty(gp.VectorParserfromGP(""));
        }

        [Fact]
        public void toGPMatrix_writes_rows_and_a_scalar_when_asked()
        {
            var gp = folder.Gp;

            Assert.Equal("[a,b;c,d]", gp.toGPMatrix(M("a,b", "c,d")));
            Assert.Equal("[x]", gp.toGPMatrix(M("x")));
            // With the flag set, a 1x1 result is written as a bare value without brackets.
            Assert.Equal("x", gp.toGPMatrix(M("x"), true));
            Assert.Equal("[a;b]", gp.toGPMatrix(L("a", "b"), true));
            Assert.Equal("a", gp.toGPMatrix(L("a"), true));
        }

        [Fact]
        public void getRank_is_0_for_zeros_1_for_one_row_and_matrank_otherwise()
        {
            var gp = folder.Gp;

            Assert.Equal(0, gp.getRank(M("0,0", "0,0")));
            Assert.Equal(1, gp.getRank(M("0,R1")));
            // The second row is twice the first, so the rank is 1.
            Assert.Equal(1, gp.getRank(M("1,R1", "2,2*R1")));
            Assert.Equal(2, gp.getRank(M("1,0", "0,R1")));
        }

        [Fact]
        public void getRank_CMD_and_getDet_CMD_finish_on_a_matrix_too_large_to_echo()
        {
            var gp = folder.Gp;
            // Debian's /etc/gprc cuts gp's output to 40 lines; gp's own default prints it all.
            gp.gp.StartInfo.EnvironmentVariables["GPRC"] = folder.Write("gprc", "lines = 0\n");
            // Entry (i,j) is 1000000000+j+100*i, for example (1,2) gives 1000000102. Every row is
            // the first row plus i times a row of 100s, so the rank is 2 and the determinant is 0.
            var big = Enumerable.Range(0, 100).Select(i => Enumerable.Range(0, 100).Select(j => (1000000000 + 100 * i + j).ToString()).ToList()).ToList();

            // The calls run on a background task so that a stalled gp makes Wait time out and fail
            // the test instead of hanging it.
            var runs = Task.Run(() => new[] { gp.getRank_CMD(big).ToString(), gp.getRank_CMD(big, "0").ToString(), gp.getDet_CMD(big, "M", "M").Trim() });

            Assert.True(runs.Wait(60000));
            Assert.Equal(new[] { "2", "2", "0" }, runs.Result);
        }

        [Fact]
        public void MaximaCOM_simplifies_and_ends_when_an_error_stops_the_batch()
        {
            var maxima = new MaximaCOM { Maxima_Path = "/usr/bin/maxima", in_tmpfile_Path = folder.Path + "in.txt", out_tmpfile_Path = folder.Path + "out.txt" };
            maxima.Init_maxima();

            Assert.Equal("x+1", maxima.Simplify("(x^2-1)/(x-1)"));
            // Division by zero must end in FileNotFoundException within 60 seconds rather than
            // blocking.
            Assert.True(Task.Run(() => Assert.Throws<FileNotFoundException>(() => maxima.Send_cmd("1/0"))).Wait(60000));
        }

        [Fact]
        public void gp_that_writes_no_result_gives_Calculation_Failed()
        {
            var gp = folder.Gp;

            // Given an output path, a failing command returns the failure text, while the
            // one-argument overload below throws instead.
            Assert.Equal("Calculation_Failed ('Command')...", gp.cmd_to_GP(folder.Path + "fail.txt", "1/0", ""));
            Assert.Throws<Exception>(() => gp.cmd_to_GP("1/0"));
            Assert.Equal("Calculation_Failed ('Solve')...", gp.toGPSolve(M("0"), M("1"), M("1"), L("x"), L("y"), L("u")));
        }

        [Fact]
        public void IsFreeParams_compares_the_rank_without_the_assumed_columns()
        {
            var names = L("a", "b");

            // Both columns have rank 1, and column b alone still has rank 1, so the result is
            // true. The identity matrix has rank 2 but only 1 without a, so it is false.
            Assert.True(DotNetNumerics.IsFreeParams(M("1,1", "2,2"), names, L("a")));
            Assert.False(DotNetNumerics.IsFreeParams(M("1,0", "0,1"), names, L("a")));
        }

        [Fact]
        public void RemoveColumnAt_removes_the_highest_index_first()
        {
            var mat = DotNetNumerics.toMatrixDouble(M("1,2,3", "4,5,6"));

            // Removing index 2 before index 0 keeps the remaining index valid, which leaves only
            // the middle column.
            var left = DotNetNumerics.RemoveColumnAt(mat, "0,2");

            Assert.Equal(new double[,] { { 2 }, { 5 } }, left.ToArray());
        }

        [Fact]
        public void GetMST_takes_voltage_sources_first_and_leaves_out_a_resistor_that_closes_a_loop()
        {
            var cf = new CalFile();
            // Nodes N1, N2 and 0 need two tree edges. R3 joins the same two nodes as V1 and would
            // close a loop.
            cf.SPICE_FileRead(folder.Write("loop.net", "V1 N1 0 1\nR1 N1 N2 1k\nR2 N2 0 1k\nR3 N1 0 1k\n"));
            var graph = new CircuitGraph();
            graph.V_total = cf.Node_List.Count;
            graph.Queue.AddComponents_netlist(cf.NetList, cf.node_map);

            var tree = KruskalMST.GetMST(graph);

            Assert.Equal(new[] { "V1", "R2" }, tree.Select(e => e.component_name));
        }

        [Fact]
        public void DeepCopy_of_equations_is_independent_of_the_original()
        {
            var cal = new CalCore(null, null);
            var original = new List<eqLine> { cal.Line_Parser("v_a - R*i_a = 0") };

            var copy = (List<eqLine>)DeepCopyUtils.DeepCopy(original);
            // The copy is a separate object, as the mutations below prove, so == here compares
            // content rather than references.
            Assert.True(copy[0] == original[0]);
            copy[0].left[1].sign = 1;
            copy[0].right.Clear();

            // The parser gave the R*i_a term a sign of -1 and put a single term on the right side.
            Assert.Equal(-1, original[0].left[1].sign);
            Assert.Single(original[0].right);
        }
    }
}

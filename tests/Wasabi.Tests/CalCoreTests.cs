using System;
using System.Collections.Generic;
using System.Linq;
using Calculator;
using Xunit;
using static Wasabi.Tests.JobTests;

namespace Wasabi.Tests
{
    /// <summary>
    /// The rules that forming the equations rests on: parsing, printing, matrices and vectors, and
    /// the helpers of the current-source branch.
    /// </summary>
    public class CalCoreTests
    {
        readonly CalCore cal = new CalCore(null, null);

        [Fact]
        public void Line_Parser_splits_signs_scalars_and_sides()
        {
            eqLine eq = cal.Line_Parser("v_a - 2*R*i_x = -c");

            Assert.Equal(new[] { "v_a", "i_x" }, eq.left.Select(t => t.element));
            Assert.Equal(new[] { 1, -1 }, eq.left.Select(t => t.sign));
            Assert.Equal(new[] { "1", "2*R" }, eq.left.Select(t => t.scalar));
            Assert.Equal("c", eq.right.Single().element);
            Assert.Equal(-1, eq.right.Single().sign);

            eqLine noSide = cal.Line_Parser(" - i_a + i_b");
            Assert.Equal(new[] { "i_a", "i_b" }, noSide.left.Select(t => t.element));
            Assert.Equal(new[] { -1, 1 }, noSide.left.Select(t => t.sign));
            Assert.Empty(noSide.right);
        }

        [Fact]
        public void eqLine_prints_and_compares_term_by_term()
        {
            var a = new eqLine(new term("x", 1, "R1 + R2"), new List<term> { new term("y", -1, "1"), new term("z", 1, "2") });

            Assert.Equal("(R1 + R2)*x=-y+(2)*z", a.ToString());
            Assert.Equal("(R1 + R2)*x", eqLine.ToString(new term("x", 1, "R1 + R2")));
            Assert.Contains(new eqLine(new term("x", 1, "R1 + R2"), new List<term> { new term("y", -1, "1"), new term("z", 1, "2") }), new List<eqLine> { a });
            Assert.True(a == new eqLine(new term("x", 1, "R1 + R2"), new List<term> { new term("y", -1, "1"), new term("z", 1, "2") }));
            Assert.True(a != new eqLine(new term("x", 1, "R1 + R2"), new List<term> { new term("y", 1, "1"), new term("z", 1, "2") }));
            Assert.True(a != new eqLine(new term("x", 1, "R1 + R2"), new List<term> { new term("z", 1, "2"), new term("y", -1, "1") }));
        }

        [Fact]
        public void make_coef_matrix_reads_the_left_side_only()
        {
            var eqs = new List<eqLine> { cal.Line_Parser("a - 2*b + b = c"), cal.Line_Parser("c = a") };

            Assert.Equal(M("1,-2+1,0", "0,0,1"), cal.make_coef_matrix(eqs, L("a", "b", "c")));
        }

        [Fact]
        public void make_vector_builds_the_four_layouts_and_the_full_vector()
        {
            var Lx = L("L1");
            var C = L("C1");
            var E = L("E1");
            var V = L("V1");

            Assert.Equal(L("v_L1", "i_C1", "v_E1"), cal.make_vector(Lx, C, E, V, 0));
            Assert.Equal(L("i_L1", "v_C1", "i_E1"), cal.make_vector(Lx, C, E, V, 1));
            Assert.Equal(L("v_V1"), cal.make_vector(Lx, C, E, V, 2));
            Assert.Equal(L("i_V1"), cal.make_vector(Lx, C, E, V, 3));
            Assert.Equal(L("i_{L1}", "v_{C1}", "i_{E1}"), cal.make_vector(Lx, C, E, V, 1, true));
            Assert.Equal(L("v_N1", "v_V1", "i_V1", "v_I1", "i_I1", "v_L1", "i_L1", "v_E1", "i_E1", "v_C1", "i_C1", "v_R1", "i_R1"),
                cal.make_vector(Lx, C, L("R1"), E, V, L("I1"), L("N1")));
        }

        [Fact]
        public void make_CoefMatrix_of_Z_puts_L_and_C_on_the_diagonal_and_the_E_block_after()
        {
            var Z = cal.make_CoefMatrix_of_Z(L("L1"), L("C1"), L("E1", "E2"), L("v_L1", "i_C1", "v_E1", "v_E2"));

            Assert.Equal(M("L1,0,0,0", "0,C1,0,0", "0,0,E1,M12", "0,0,M21,E2"), Z);
        }

        [Fact]
        public void combine_3matrices_pads_with_zeros_and_ExtractFromMatrix_takes_the_columns_back()
        {
            var all = cal.combine_3matrices(M("a", "b"), M("c,d"), M("e", "f"));

            Assert.Equal(M("a,c,d,e", "b,0,0,f"), all);
            Assert.Equal(M("c,d", "0,0"), cal.ExtractFromMatrix(all, 1, 2));
        }

        [Fact]
        public void ToString_draws_fractions_on_three_lines()
        {
            string nl = Environment.NewLine;

            Assert.Equal("1" + new string(' ', 14) + nl + "----   0       " + nl + "R1" + new string(' ', 13) + nl + nl,
                cal.ToString(M("1/R1,0"), true, true));
            Assert.Equal(nl + "0    R1    " + nl + nl, cal.ToString(M("0,R1"), true, true));
        }

        [Fact]
        public void findSingleNodebyNameinEqList_finds_one_to_one_equations_and_already_substituted_node_drops_repeats()
        {
            cal.build_eq_PD(L("v_R1 = v_N1", "v_C1 - v_N2 = 0", "v_R2 = v_N1", "v_R3 = v_N2"));
            cal.node_element_List = L("N2", "N1");

            var found = cal.findSingleNodebyNameinEqList(true);

            Assert.Equal(new[] { 0, 2, 3 }, found.Select(n => n.i_eqList));
            Assert.Equal(new[] { "N1", "N1", "N2" }, found.Select(n => n.node_name));
            Assert.False(found[0].left);
            Assert.Equal(new[] { 0, 3 }, cal.already_substituted_node(found).Select(n => n.i_eqList));
            Assert.Equal(L("N1", "N2"), cal.node_element_List);
        }

        [Fact]
        public void findSingleCurrentbyNameinKCLeq_keeps_equations_of_two_terms()
        {
            cal.build_eq_KCL(L("i_I1 + i_R1 = i_C1", "i_R1 = i_L1"));

            var found = cal.findSingleCurrentbyNameinKCLeq("R1");

            Assert.Equal(1, found.Single().i_eqList);
            Assert.Empty(cal.findSingleCurrentbyNameinKCLeq("C1"));
        }

        [Fact]
        public void can_cancel_needs_opposite_signs_and_equal_scalars()
        {
            var eqs = new List<eqLine> { cal.Line_Parser("i_a + i_b = i_a"), cal.Line_Parser("i_a + i_b = R*i_a") };

            Assert.True(cal.can_cancel(eqs, cal.findbyNameinEqList("i_a", eqs[0], 0)));
            Assert.False(cal.can_cancel(eqs, cal.findbyNameinEqList("i_a", eqs[1], 1)));
        }

        [Fact]
        public void analysis_eqLine_reports_only_names_seen_before_as_overlaps()
        {
            var eqs = new List<eqLine> { cal.Line_Parser("a + b = a"), cal.Line_Parser("b = c") };

            Assert.Equal(L("a", "b"), cal.analysis_eqLine(eqs).overlap_term_name);
            Assert.Equal(L("a"), cal.analysis_eqLine(eqs[0]).overlap_term_name);
            Assert.Equal(L("a", "b", "a"), cal.analysis_eqLine(eqs[0]).term_name);
        }

        [Fact]
        public void zero_equals_keeps_an_equation_that_reads_x_equals_0_once_and_unchanged()
        {
            var cf = new CalFile();
            using (var folder = new Folder())
            {
                cf.SPICE_FileRead(folder.Write("rc.net", RC));
            }
            var calc = new CalCore(cf.Std_FSharp, cf.FSharp_Std);
            var zero = calc.Line_Parser("v_R1 - v_N001 = 0");
            var other = calc.Line_Parser("v_R1 = v_N001");

            var result = calc.zero_equals(new List<eqLine> { zero, other });

            Assert.Equal(2, result.Count);
            Assert.Same(zero, result[0]);
            Assert.Equal("v_R1-v_N001=0", zero.ToString());
            Assert.Equal("v_R1=v_N001", other.ToString());
        }
    }
}

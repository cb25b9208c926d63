/*
 * Parses a grid of numeric strings into a Math.NET dense double matrix and uses rank to test
 * whether chosen variables are free. Their columns are found by name, removed from the highest
 * index down, and the rank of what remains is compared with the rank of the full matrix. Column
 * positions pass between the steps as a comma-separated string built by SearchIndex and parsed by
 * RemoveColumnAt.
 */
using MathNet.Numerics.LinearAlgebra;
using MathNet.Symbolics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calculator
{
    public class DotNetNumerics
    {
        public static int GetRankDouble(List<List<string>> mat)
        {
            // 行列オブジェクトを作成する
            Matrix<double> mat2 = toMatrixDouble(mat);
            // ランクを計算する
            return mat2.Rank();
        }

        /// <summary>
        /// The column count comes from the first row, and each entry goes through double.Parse,
        /// which follows the current culture and throws on non-numeric text.
        /// </summary>
        public static Matrix<double> toMatrixDouble(List<List<string>> mat)
        {
            // 行列オブジェクトを作成する
            double[,] matrix = new double[mat.Count, mat[0].Count];
            for (int i = 0; i < mat.Count; i++)
            {
                for (int j = 0; j < mat[i].Count; j++)
                {
                    matrix[i, j] = double.Parse(mat[i][j]);
                }
            }
            // 行列を返す
            return Matrix<double>.Build.DenseOfArray(matrix);
        }

        //仮定した変数が自由変数か調べる
        public static bool IsFreeParams(List<List<string>> mat, List<string> All_Variable, List<string> Assume_free_variable)
        {
            
            //仮定した自由変数を結び行列から削除
            Matrix<double> AssumeResult = RemoveColumnAt(toMatrixDouble(mat), SearchIndex(All_Variable, Assume_free_variable));
            //仮定した自由変数が本当に自由変数なら結びはならない
            int AssumeResultRank = AssumeResult.Rank();

            //与えられた行列のランク
            int ValueResult = GetRankDouble(mat);

            // True when removing the assumed columns leaves the rank unchanged, e.g. a rank-2
            // matrix that still has rank 2 without them.
            return (ValueResult == AssumeResultRank);
        }

        //列ベクトルを削除する
        public static Matrix<double> RemoveColumnAt(Matrix<double> mat, string except_List = "")
        {
            //間違えずにremoveするために後ろから消す
            List<int> ex_listIndex = new List<int>();
            string[] Array_list_free = (except_List).Split(',');

            foreach (string s in Array_list_free)
            {
                if (s == "")
                {
                    continue;
                }
                ex_listIndex.Add(Int32.Parse(s));
            }
            // Descending order keeps indices valid: removing column 2 before column 0 leaves 0 in
            // place, while removing 0 first would shift the old column 2 to 1.
            ex_listIndex.Sort((a, b) => b - a);

            Matrix<double> tmp = mat;
            for (int i = 0; i < ex_listIndex.Count; i++)
            {
                tmp = tmp.RemoveColumn(ex_listIndex[i]);
            }
            return tmp;
        }

        //変数の列番号をカンマ区切りで返す
        public static string SearchIndex(List<string> All_Variable, List<string> variable)
        {
            string str = "";
            int num = -1;

            for (int j = 0; j < variable.Count; j++)
            {
                // Names missing from All_Variable are skipped, e.g. All_Variable [x,y,z] and
                // variable [z,q,x] give "2,0".
                num = All_Variable.IndexOf(variable[j]);
                if (num != -1)
                {
                    str += num + ",";
                }
            }
            if (str.Count() > 0)
            {
                str = str.Remove(str.Count() - 1);
            }
            return str;
        }


    }
}

/*
 * Holds position records that point at one coefficient term inside a list of parsed equations:
 * which equation, which side and which term. A derived record adds a node name, and a named group
 * gathers several records.
 */
using System;
using System.Collections.Generic;
using MathNet.Symbolics;

namespace Calculator
{
    /// <summary>
    /// 等式の係数情報を得る、シンボルの情報を格納するクラスです。
    /// </summary>
    public class _indexer
    {
        //コンストラクト時にメンバ変数の変更する関数を外から呼び出して異動させていくクラス。
        public int i_eqList;                   //どの等式の情報から取得するか
        public int i_term;                 //eqlines内のターム（係数）番号

        //どちらの項 true なら左で false なら右で
        public bool left = true;

        //コンストラクタで呼ぶ : なにもしない
        public _indexer()
        { }
        public _indexer(int _i_eqList, bool _left, int _i_term)
        {
            i_eqList = _i_eqList;
            left = _left;
            i_term = _i_term;
        }

        /// <summary>
        /// Two records match when the equation index, side and term index all agree. The derived
        /// record inherits this, so node_name plays no part in equality.
        /// </summary>
        public override bool Equals(Object obj)
        {
            _indexer t_obj = obj as _indexer;

            if (t_obj == null)
                return false;
            else
                return (i_eqList == t_obj.i_eqList && left == t_obj.left && i_term == t_obj.i_term);
        }
        /// <summary>
        /// Every instance returns the same constant, so records that are Equal always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            return 0;
        }
    }

    public class _node_indexer : _indexer
    {
        public string node_name;
        //コンストラクタ
        public _node_indexer(int _i_eqList, bool _left, int _i_term, string _node_name)
        {
            i_eqList = _i_eqList;
            left = _left;
            i_term = _i_term;
            node_name = _node_name;
        }
    }


    public class multi_element_indexer
    {
        /// <summary>
        /// The constructor leaves this null, so callers must assign a list before using it.
        /// </summary>
        public List<_indexer> index;    //simbolと等式を照合するための情報
        public string element_name = "";

        public multi_element_indexer(){
        }
    }
}

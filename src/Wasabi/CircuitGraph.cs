/*
 * Builds a spanning tree of a circuit graph by Kruskal's method. Netlist components become Edge
 * objects between numbered nodes and are sorted into Queue_circuit by component type. GetMST takes
 * them in that priority order, keeping each edge that joins two parts the weighted union-find
 * still sees as separate. GetMST calls UpdateQueue itself before taking edges. V_total sizes the
 * union-find, so node numbers must lie in 0..V_total-1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static Calculator.CalFile;
using System.Collections;

namespace Wasabi
{
    /// <summary>
    /// Weighted quick-union without path compression. id holds each node's parent, and a node is a
    /// root when id[p] equals p. sz holds tree sizes, valid only at roots, and cnt counts
    /// components. Hanging the smaller tree under the larger keeps trees about log2 N deep at most.
    /// </summary>
    class Weighted_Union_Find
    {
        private int[] id;
        private int[] sz;
        private int cnt;
        public Weighted_Union_Find(int N)
        {
            cnt = N;
            //初期化
            id = new int[N];
            for (int i = 0; i < N; i++)
            {
                id[i] = i;
            }

            sz = new int[N];
            for (int i = 0; i < N; i++)
            {
                sz[i] = 1;
            }
        }

        public int count()
        {
            return cnt;
        }

        public bool connected(int p, int q)
        {
            return (find(p) == find(q));
        }

        private int find(int p)
        {
            // Follows parents up to the root; all nodes of one component reach the same root.
            while (p != id[p])
            {
                p = id[p];
            }
            return p;
        }

        public void union(int p, int q)
        {


            int i = find(p);
            int j = find(q);

            if (i == j) return;
            // The smaller tree goes under the larger, and on a tie j goes under i. With N=3,
            // union(0,1) sets id[1]=0, sz[0]=2 and cnt=2.
            if (sz[i] < sz[j])
            {
                id[i] = j; sz[j] += sz[i];
            }
            else
            {
                id[j] = i; sz[i] += sz[j];

            }
            cnt--;
        }

        public String TraceSZ() {
            return ArrayToString(sz);
        }
        public String Traceid()
        {
            return ArrayToString(id);
        }

        public string TraceOut()
        {
            // Prints a header of node indexes, then the id row, the sz row and the count,
            // tab-separated so the columns line up under the header.
            StringBuilder sb = new StringBuilder();


        
            sb.Append("\t");
            for (int i = 0; i < id.Count(); i++)
            {
                sb.Append(i.ToString() + "\t");
            }
            sb.AppendLine();
            sb.AppendLine("ID: \t" + Traceid());
            sb.AppendLine("SZ: \t" + TraceSZ());
            sb.AppendLine("CNT: \t" + count());
            return sb.ToString();
        }

        public String ArrayToString(int[] a) {
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < a.Count(); i++)
            {
                sb.Append(a[i].ToString() + "\t");
            }
            return sb.ToString();
        }

    }
    class KruskalMST
    {
        public static List<Edge> GetMST(CircuitGraph G)
        {
            // Rebuilding the queue first lets repeated calls start from the full edge list.
            G.Queue.UpdateQueue();
            List<Edge> Route = new List<Edge>();
            Weighted_Union_Find wuf = new Weighted_Union_Find(G.V_total);

            // A tree on V_total nodes has V_total-1 edges, so the loop stops there. If the graph
            // is disconnected, the queue runs dry first and the result is a forest.
            while (!G.Queue.isEmpty() && Route.Count < G.V_total - 1)
            {
                Edge e = G.Queue.delMin();

                int v = e.either();
                int w = e.other();
                // An edge whose ends are already joined would close a loop, so it is skipped.
                if (!wuf.connected(v, w))
                {
                    wuf.union(v, w);
                    Route.Add(e);
                }
            }

            return Route;

        }
    }

    class CircuitGraph
    {
        /// <summary>
        /// Node count; it sizes the union-find in GetMST.
        /// </summary>
        public int V_total
        {
            get;
            set;
        }

        public Queue_circuit Queue = new Queue_circuit();

        public CircuitGraph()
        {

        }
    }

    class Edge
    {

        public int node1;
        public int node2;
        public int weight;
        public terminal_components.Components type;

        /// <summary>
        /// Returns the two ends as stored; the union-find does not care which end is which.
        /// </summary>
        public int either()
        {
            return node1;
        }

        public int other()
        {
            return node2;
        }
        //コンポーネントの名前
        public string component_name = "";

        public Edge(int _node1, int _node2, string _component_name, terminal_components.Components _type, int _weight = 1)
        {
            node1 = _node1;
            node2 = _node2;

            component_name = _component_name;
            weight = _weight;
            type = _type;
        }
    }

    class Queue_circuit
    {
        /// <summary>
        /// The edge order that delMin serves. The five lists hold edges by component type until
        /// UpdateQueue merges them.
        /// </summary>
        private LinkedList<Edge> queue = new LinkedList<Edge>();
        private List<Edge> min = new List<Edge>();
        private List<Edge> Next_min = new List<Edge>();
        private List<Edge> Next_max = new List<Edge>();
        private List<Edge> max = new List<Edge>();
        private List<Edge> others = new List<Edge>();

        private const int Max_Weight = 100000;
        private const int NextMax_Weight = 10000;
        private const int NextMin_Weight = -1000;
        private const int Min_Weight = -100000;


        public Edge delMin()
        {
            // Takes the front of the linked list. On an empty queue First is null and this throws,
            // so GetMST checks isEmpty first.
            Edge tmp_E = queue.First.Value;
            queue.RemoveFirst();
            return tmp_E;
        }

        public void Add_Components(Edge e, terminal_components.Components component)
        {
            // Voltage sources go to min, capacitors to Next_min, resistors to others, inductors to
            // Next_max and current sources to max. Any other type is dropped and never reaches the
            // tree.
            switch (component)
            {
                case terminal_components.Components.Voltage_Src:
                    min.Add(e);
                    break;
                case terminal_components.Components.Current_Src:
                    max.Add(e);
                    break;
                case terminal_components.Components.Indutor:
                    Next_max.Add(e);
                    break;
                case terminal_components.Components.Capacitor:
                    Next_min.Add(e);
                    break;
                case terminal_components.Components.Resistor:
                    others.Add(e);
                    break;
                default:
                    break;
            }
        }

        public void UpdateQueue()
        {
            // Each list is pushed onto the front in turn, so the last one pushed comes first. The
            // order is voltage sources, capacitors, resistors, inductors, then current sources
            // last, each group reversed from its insertion order. The lists are not cleared, so
            // adding components again appends to them.
            queue.Clear();

            AddFirst_Queue_From_List(max);
            AddFirst_Queue_From_List(Next_max);
            AddFirst_Queue_From_List(others);
            AddFirst_Queue_From_List(Next_min);
            AddFirst_Queue_From_List(min);

        }

        private void AddFirst_Queue_From_List(List<Edge> e) 
        {
            foreach (var item in e)
            {
                queue.AddFirst(item);
            }
        }

        public void AddComponents_netlist(Dictionary<string, terminal_components> netlist, Dictionary<string, int> node_map)
        {
            foreach (var component in netlist)
            {
                // Each entry's first two terminals are mapped to node numbers through node_map,
                // and the dictionary key becomes the component name. A terminal missing from
                // node_map throws KeyNotFoundException.
                Add_Components(new Edge(node_map[component.Value.term[0]], node_map[component.Value.term[1]], component.Key, component.Value.type), component.Value.type);
            }
        }

        public bool isEmpty()
        {
            // Both ends are null only when the list is empty.
            return queue.First == null && queue.Last == null;
        }
    }
}

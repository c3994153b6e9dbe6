/*
 * A generic tree node holding a value and its child nodes, flattened by WalkTree in parent-first
 * order.
 */
using System;
using System.Collections.Generic;

namespace ProFit.Application.TechnicalToolbox.ModelingView
{
    public class Tree<T>
    {
        public T Value { get; set; }
        public List<Tree<T>> SubValues { get; }

        public Tree()
        {
            SubValues = new List<Tree<T>>();
        }

        public List<T> WalkTree(Func<T, bool> skipNode)
        {
            var tree = new List<T>();
            // A skipped node drops its whole subtree, since children are only visited when their
            // parent is kept.
            if (!skipNode(Value))
            {
                tree.Add(Value);
                foreach (var tr in SubValues)
                {
                    tree.AddRange(tr.WalkTree(skipNode));
                }
            }

            return tree;
        }
    }
}

namespace Ixmeno.TreeData {
    
    
    /// <summary>
    /// An ID-2 node that is used only as a stand-in for other, more well-defined nodes.
    /// </summary>
    public abstract class Dummy : Node {
        
        /// <summary>
        /// Initializes a Dummy of the specified parent.
        /// </summary>
        internal Dummy(Parent parent) : 
                base(parent) {
        }
        
        /// <summary>
        /// Replaces the specified ID-2 tree node with a dummy of itself, regardless
        /// of whether it already is a dummy.
        /// </summary>
        public static void Replace(ref INode oldNode) {
            // Writes the replacement back, so the caller's variable refers to the dummy.
            oldNode = Dummy.Replace(oldNode);
        }
        
        /// <summary>
        /// Replaces the specified ID-2 tree node with a dummy of itself, regardless
        /// of whether it already is a dummy. Returns the new node, which will be
        /// a dummy of a type corresponding to that of the old node.
        /// </summary>
        public static new Dummy Replace(INode oldNode) {
            // A node that is already a dummy is returned unchanged and nothing is replaced.
            if ((oldNode is Dummy)) {
                return ((Dummy)(oldNode));
            }
            else {
                if ((oldNode is IGroupedNode)) {
                    // Takes the first node parsed from the replacement text. The cast throws
                    // InvalidCastException if that node is not a Dummy.
                    return ((Dummy)(oldNode.Parent.LocalChildren.Replace(oldNode, (oldNode.Name + ";"))[0]));
                }
                else {
                    if ((oldNode is IListedNode)) {
                        return ((Dummy)(oldNode.Parent.LocalChildren.Replace(oldNode, "?")[0]));
                    }
                    else {
                        throw new System.Exception("Internal error: Unable to determine type of oldNode.");
                    }
                }
            }
        }
    }
}

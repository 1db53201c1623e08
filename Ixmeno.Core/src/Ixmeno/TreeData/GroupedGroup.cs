namespace Ixmeno.TreeData {
    
    
    /// <summary>
    /// Represents a node that is both a group and, itself, a group member.
    /// </summary>
    public class GroupedGroup : GroupEx, IGroupedNodeEx, INodeEx {
        
        /// <summary>
        /// Initializes a new instance of the GroupedGroup class.
        /// </summary>
        /// <param name="parent">The parent of this node.</param>
        /// <param name="name">The identifier token of this node.</param>
        /// <param name="insignificant1">The string-wrapped insignificant text between the name and the equals sign.</param>
        /// <param name="equals">The equals token, or an empty string placeholder.</param>
        /// <param name="insignificant2">The string-wrapped insignificant text between the equals sign and the start of a two-separated group's children.</param>
        /// <param name="colon">The colon text.</param>
        /// <param name="inheritenceList">The list of nodes from which this group inherits, if any.</param>
        /// <param name="beginBracket">The begin-bracket, or an empty string if not applicable.</param>
        /// <param name="tok">The tokenizer which reads the source files.</param>
        /// <param name="out1">The first insignificant text fragment.</param>
        /// <param name="out2">The last token in the stream.</param>
        internal GroupedGroup(Group parent, Token name, Token insignificant1, Token equals, Token insignificant2, Token colon, InheritenceList inheritenceList, Token beginBracket, Tokenizer tok, out Token out1, out Token out2) : 
                base(parent, colon, inheritenceList, beginBracket, tok) {
            // Keeps a Group-typed copy of the parent, which Name uses for renameChild.
            this.parent = parent;
            if ((name.IsIdentifier == false)) {
                throw new System.Exception("Internal error: The specified name token is not an identifier.");
            }
            if ((insignificant1.IsInsignificant == false)) {
                throw new System.Exception("Internal error: The specified insignificant1 token is not insignificant.");
            }
            // An empty equals token means no equals sign was written.
            if ((((string)(equals) != "=") 
                        && ((string)(equals) != ""))) {
                throw new System.Exception("Internal error: The specified equals token is not an equals sign or an empty string.");
            }
            if ((insignificant2.IsInsignificant == false)) {
                throw new System.Exception("Internal error: The specified insignificant2 token is not insignificant.");
            }
            this.name = name;
            this.insignificant1 = insignificant1;
            this.equals = equals;
            this.insignificant2 = insignificant2;
            // Reads ahead one significant token, skipping insignificant text first, to see whether
            // a semicolon ends the group.
            Token next = tok.Read();
            Token insig;
            if (next.IsInsignificant) {
                insig = next;
                next = tok.Read();
            }
            else {
                insig = "";
            }
            // The semicolon belongs to this group, so there is no look-ahead left for the caller
            // and both outs are null.
            if (((string)(next) == ";")) {
                out1 = null;
                out2 = null;
                this.insignificant3 = insig;
                this.semicolon = next;
            }
            else {
                // The tokenizer has already passed these tokens, so they go back to the caller
                // through out1 and out2. The caller must handle them instead of reading again.
                out1 = insig;
                out2 = next;
                this.insignificant3 = "";
                this.semicolon = "";
            }
        }

        public override string GetDefiningText() {
            // Must use the same order as WriteTo so both produce identical text.
            return (name + (insignificant1 + (equals + (insignificant2 + (base.GetDefiningText() + (insignificant3 + semicolon))))));
        }
        
        /// <summary>
        /// O(n); Gets the significant text of the node, defining the semantics of the node.
        /// </summary>
        public override string GetSignificantText() {
            // Leaves out the insignificant text; name, equals and semicolon remain.
            return (name + (equals + (base.GetSignificantText() + semicolon)));
        }
        
        /// <summary>
        /// Writees the defining text to the specified stream.
        /// </summary>
        public override void WriteTo(System.IO.TextWriter stream) {
            // Writes in the same order as GetDefiningText.
            stream.Write(name);
            stream.Write(insignificant1);
            stream.Write(equals);
            stream.Write(insignificant2);
            base.WriteTo(stream);
            stream.Write(insignificant3);
            stream.Write(semicolon);
        }
        
        public override void Format(IFormatter formatter) {
            base.Format(formatter);
            // The formatter works on a flag, and the flag is turned back into a ";" or empty token
            // afterward.
            bool hasTerminatingSemicolon = ((string)(semicolon) == ";");
            formatter.Format(this, ref insignificant1, ref equals, ref insignificant2, ref insignificant3, ref hasTerminatingSemicolon);
            if (hasTerminatingSemicolon) {
                semicolon = ";";
            }
            else {
                semicolon = "";
            }
        }
        
        /// <summary>
        /// Gets or sets the name of this node.
        /// </summary>
        public string Name {
            get {
                return name;
            }
            set {
                // Setting the same name does nothing and raises no event.
                if ((value != name)) {
                    Token tok = ((Token)(value));
                    if ((tok.IsIdentifier == false)) {
                        throw new System.ArgumentException(("The specified name \"" 
                                        + ((string)(tok) + "\" is not a valid identifier.")));
                    }
                    // Runs after validation and before the field is assigned, so renameChild still
                    // sees the old name. If it throws, the name stays unchanged and no event
                    // fires.
                    parent.renameChild(name, value);
                    this.name = tok;
                    this.invokeNameChanged();
                }
            }
        }
        
        public Group Parent {
            get {
                return parent;
            }
        }
        
        /// <summary>
        /// Gets or sets whether the group has a terminating semicolon mark.
        /// This value affects how the output is written by <see cref="Node.WriteTo(System.IO.TextWriter)"/>.
        /// </summary>
        bool IGroupedNodeEx.HasTerminatingSemicolon {
            get {
                // Only an exact ";" counts as a terminating semicolon.
                return ((string)(semicolon) == ";");
            }
            set {
                this.semicolon = ((Token)(value ? ";" : ""));
            }
        }
        
        /// <summary>
        /// [Internal] Sets the Parent property of the node to the specified parent.
        /// </summary>
        internal override void setParent(Parent parent) {
            base.setParent(parent);
            // Keeps the typed parent in step with the base. A parent that is not a Group throws
            // InvalidCastException.
            this.parent = ((Group)(parent));
        }
        
        /// <summary>
        /// Fires the NameChanged event.
        /// </summary>
        private void invokeNameChanged() {
            if ((this.nameChanged != null)) {
                this.nameChanged(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Occurs when the Name value of the node is changed.
        /// </summary>
        public event System.EventHandler<System.EventArgs> NameChanged {
            // Synchronized on an instance accessor locks this object during add and remove.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add {
                nameChanged = (System.EventHandler<System.EventArgs>)System.Delegate.Combine(nameChanged, value);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove {
                nameChanged = (System.EventHandler<System.EventArgs>)System.Delegate.Remove(nameChanged, value);
            }
        }
        
        private System.EventHandler<System.EventArgs> nameChanged;
        
        private Group parent;
        
        /// <summary>
        /// The name of this node.
        /// </summary>
        private Token name;
        
        /// <summary>
        /// The string-wrapped insignificant text between the name and the equals sign.
        /// </summary>
        private Token insignificant1;
        
        /// <summary>
        /// The equals sign of this symbol, or the empty string if no equals sign is present.
        /// </summary>
        private Token equals;
        
        /// <summary>
        /// The string-wrapped insignificant text between the equals sign and the start of a two-separated group's children.
        /// </summary>
        private Token insignificant2;
        
        /// <summary>
        /// The string-wrapped insignificant text between the children and the end of the group.
        /// </summary>
        private Token insignificant3;
        
        /// <summary>
        /// The terminating semicolon of this group, if any.
        /// </summary>
        private Token semicolon;
    }
}

/*
 * Declares the node contract for a tree document: text output, formatting through an IFormatter,
 * path lookup and creation, and position data such as parent, roots, index and depth. Public
 * interfaces split nodes into grouped ones, with a settable name and a Group parent, and listed
 * ones with a List parent; internal counterparts add parent setting and a trailing separator flag.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Ixmeno.Collections;

namespace Ixmeno.TreeData {
	public interface INode {
		void WriteTo(TextWriter stream);
		void Format(IFormatter formatter);
		string GetDefiningText();
		string GetSignificantText();
		
		INode FindAtPath(string path);
		INode MakeAtPath(string path); // makes a node at the specified parth
		bool TryFindAtPath(string path, out INode node);
		bool ValidatePath(string path);

		Parent Parent { get; }
		TreeFile FileRoot { get; }
		TreeFile OriginalRoot { get; }
		string Name { get; }
		int Index { get; }
		int FileDepth { get; } // level of nesting within file
		string FullPath { get; }
	}
	internal interface INodeEx : INode {
		void setParent(Parent parent);
	}
	public interface IGroupedNode : INode {
		event EventHandler<EventArgs> NameChanged;
		Group Parent { get; }
		string Name { get; set; }
	}
	internal interface IGroupedNodeEx : IGroupedNode, INodeEx, INode {
		bool HasTerminatingSemicolon { get; set; }
		
	}
	public interface IListedNode : INode {
		List Parent { get; }
	}
	internal interface IListedNodeEx : IListedNode, INodeEx, INode {
		bool HasTerminatingComma { get; set; }
	}
}

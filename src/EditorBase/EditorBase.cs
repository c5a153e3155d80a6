/*
 * Holds small editor-wide helpers: a tree view utility, a single shared gizmo whose mode setter
 * raises ModeChanged, and a registry of resource kinds looked up by name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EditorBase
{
	static class TreeViewUtils
	{
		public static void ExpandAllPathToNode( TreeNode node )
		{
			// Starts at the node's parent, so the node itself is not expanded.
			for( TreeNode parent = node.Parent; parent != null; parent = parent.Parent )
				parent.Expand();
		}
	}

	class Gizmo
	{
		public enum Modes
		{
			Translate,
			Rotate,
			Scale,
			View,
		}

		static readonly Gizmo instance = new Gizmo();
		Modes mode;

		public static Gizmo Instance { get { return instance; } }

		public event EventHandler ModeChanged;

		public Modes Mode
		{
			get { return mode; }
			set
			{
				// The event fires on every assignment, even when the new mode equals the old one.
				mode = value;
				if( ModeChanged != null )
					ModeChanged( this, EventArgs.Empty );
			}
		}
	}

	/// <summary>A kind of resource file, such as entity types (*.type).</summary>
	class ResourceType
	{
		public ResourceType( string name, string extension )
		{
			Name = name;
			Extension = extension;
		}

		public string Name { get; private set; }
		public string Extension { get; private set; }
	}

	class ResourceTypeManager
	{
		static readonly ResourceTypeManager instance = new ResourceTypeManager();
		readonly List<ResourceType> types = new List<ResourceType>();

		public static ResourceTypeManager Instance { get { return instance; } }

		public void Register( ResourceType type )
		{
			// Removing entries with the same name first lets a later registration replace an
			// earlier one, so names stay unique in the list.
			types.RemoveAll( t => t.Name == type.Name );
			types.Add( type );
		}

		public ResourceType GetByName( string name )
		{
			// Returns null when no type with that name is registered.
			return types.Find( t => t.Name == name );
		}
	}
}

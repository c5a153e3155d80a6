/*
 * Shows a modal Windows Forms dialog that lists entities from Entities.Instance in a tree and lets
 * the user pick one, or a null choice when that is allowed. The constructor fills the tree once
 * through RebuildEntityList, selecting the current entity, and then stores the form in a static
 * field that GetInstance returns until the form closes. Selection events keep the OK button
 * enabled only while a selectable node is chosen. A double-click on the selected node or the Enter
 * key closes the form with OK, and the caller then reads the choice through GetSelectedEntity.
 * TRACE is defined so that the Trace.Assert call is compiled in.
 */
#define TRACE

#region Using directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;

using Engine;
using Engine.EntitySystem;
using EditorBase;

#endregion

namespace EntityPicker
{
	class EntityPickerForm : Form
	{
		IContainer components;
		TreeView treeViewEntities;
		Button buttonOk;
		Button buttonCancel;
		ImageList imageList;

		Entity ownerEntity;
		//entityClassType skips not entity classes.
		Type entityClassType;
		bool allowChooseNull;
		TreeNode nullNode;

		/// <summary>
		/// Set at the end of the constructor and cleared on FormClosed, so it is null whenever no
		/// picker form is open.
		/// </summary>
		static EntityPickerForm instance;

		public EntityPickerForm( Entity ownerEntity, Type entityClassType, bool allowChooseNull, Entity currentEntity )
		{
			InitializeComponent();
			this.ownerEntity = ownerEntity;
			this.entityClassType = entityClassType;
			this.allowChooseNull = allowChooseNull;

			RebuildEntityList( currentEntity );

			instance = this; 
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && ( components != null ) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		void InitializeComponent()
		{
			components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager( typeof( EntityPickerForm ) );
			treeViewEntities = new TreeView();
			imageList = new ImageList( components );
			buttonOk = new Button();
			buttonCancel = new Button();
			SuspendLayout();
			//
			// treeViewEntities
			//
			treeViewEntities.ImageIndex = 0;
			treeViewEntities.ImageList = imageList;
			treeViewEntities.Location = new Point( 12, 12 );
			treeViewEntities.Name = TextCodec.DecodeBase64Unicode( "dAByAGUAZQBWAGkAZQB3AA==" );
			treeViewEntities.SelectedImageIndex = 0;
			treeViewEntities.Size = new Size( 394, 338 );
			treeViewEntities.TabIndex = 0;
			treeViewEntities.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler( treeViewEntities_NodeMouseDoubleClick );
			treeViewEntities.AfterSelect += new TreeViewEventHandler( treeViewEntities_AfterSelect );
			treeViewEntities.KeyDown += new KeyEventHandler( treeViewEntities_KeyDown );
			//
			// imageList
			//
			imageList.ImageStream = (ImageListStreamer)resources.GetObject( TextCodec.DecodeBase64Unicode( "aQBtAGEAZwBlAEwAaQBzAHQAVAByAGUAZQBWAGkAZQB3AC4ASQBtAGEAZwBlAFMAdAByAGUAYQBtAA==" ) );
			imageList.TransparentColor = Color.Fuchsia;
			imageList.Images.SetKeyName( 0, TextCodec.DecodeBase64Unicode( "RABpAHIAZQBjAHQAbwByAHkALgBiAG0AcAA=" ) );
			imageList.Images.SetKeyName( 1, TextCodec.DecodeBase64Unicode( "RABlAGYAYQB1AGwAdAAuAGIAbQBwAA==" ) );
			imageList.Images.SetKeyName( 2, TextCodec.DecodeBase64Unicode( "RQBuAHQAaQB0AHkALgBiAG0AcAA=" ) );
			//
			// buttonOk
			//
			buttonOk.DialogResult = DialogResult.OK;
			buttonOk.Location = new Point( 244, 362 );
			buttonOk.Name = "";
			buttonOk.Size = new Size( 75, 23 );
			buttonOk.TabIndex = 1;
			buttonOk.Text = TextCodec.DecodeBase64Unicode( "TwBLAA==" );
			buttonOk.UseVisualStyleBackColor = true;
			//
			// buttonCancel
			//
			buttonCancel.DialogResult = DialogResult.Cancel;
			buttonCancel.Location = new Point( 331, 362 );
			buttonCancel.Name = "";
			buttonCancel.Size = new Size( 75, 23 );
			buttonCancel.TabIndex = 2;
			buttonCancel.Text = "";
			buttonCancel.UseVisualStyleBackColor = true;
			//
			// EntityPickerForm
			//
			AcceptButton = buttonOk;
			AutoScaleDimensions = new SizeF( 6F, 13F );
			AutoScaleMode = AutoScaleMode.Font;
			CancelButton = buttonCancel;
			ClientSize = new Size( 418, 397 );
			Controls.Add( buttonCancel );
			Controls.Add( buttonOk );
			Controls.Add( treeViewEntities );
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			Name = TextCodec.DecodeBase64Unicode( "QwBoAG8AbwBzAGUARQBuAHQAaQB0AHkARgBvAHIAbQA=" );
			StartPosition = FormStartPosition.CenterScreen;
			Text = TextCodec.DecodeBase64Unicode( "QwBoAG8AbwBzAGUAIABFAG4AdABpAHQAeQA=" );
			FormClosed += new FormClosedEventHandler( EntityPickerForm_FormClosed );
			ResumeLayout( false );
		}

		public static EntityPickerForm GetInstance()
		{
			return instance;
		}

		void EntityPickerForm_FormClosed( object sender, FormClosedEventArgs e )
		{
			instance = null;
		}

		/// <summary>
		/// Update entity list.
		/// </summary>
		/// <param name="currentEntity">Select this entity after updating if not null.</param>
		void RebuildEntityList( Entity currentEntity )
		{
			treeViewEntities.BeginUpdate();

			treeViewEntities.Nodes.Clear();

			TreeNode nodeToSelect = null;

			//fill
			foreach( Entity entity in Entities.Instance.EntitiesCollection )
			{
				//exclude not included in world
				if( entity.IsEditorExcludedFromWorld() )
					continue;

				//exclude not referencable entity classes
				if( entityClassType != null )
				{
					if( !entityClassType.IsAssignableFrom( entity.GetType() ) )
						continue;
				}

				// Named entities are listed; when an owner is given, a LogicEntityClass whose
				// class type accepts the owner's type is listed as well, even without a name.
				bool addToList = !string.IsNullOrEmpty( entity.Name );

				if( ownerEntity != null )
				{
					LogicEntityClass entityClass = entity as LogicEntityClass;
					if( entityClass != null && entityClass.EntityClassInfo != null && entityClass.EntityClassInfo.EntityClassType.IsAssignableFrom( ownerEntity.GetType() ) )
						addToList = true;
				}

				if( !addToList )
					continue;

				// Image index 2 marks entity nodes, while the null node uses index 1.
				TreeNode node = new TreeNode( entity.ToString(), 2, 2 );
				node.Name = node.Text;
				node.Tag = entity;

				treeViewEntities.Nodes.Add( node );

				if( entity == currentEntity )
					nodeToSelect = node;
			}

			//sort
			treeViewEntities.TreeViewNodeSorter = new NodeSorter();
			// NodeSorter puts nodes with children before leaves and then orders by text; every
			// node added here is a leaf, so the result is plain text order.
			treeViewEntities.Sort();

			if( nodeToSelect != null )
			{
				TreeViewUtils.ExpandAllPathToNode( nodeToSelect );
				treeViewEntities.SelectedNode = nodeToSelect;
			}

			//add null entity
			if( allowChooseNull )
			{
				// The null node is added after sorting, so it always sits at the end of the list.
				nullNode = new TreeNode( "", 1, 1 );
				nullNode.Name = nullNode.Text;
				treeViewEntities.Nodes.Add( nullNode );

				if( currentEntity == null )
					treeViewEntities.SelectedNode = nullNode;
			}

			treeViewEntities.EndUpdate();

			// If the current entity was filtered out and no null choice exists, nothing is
			// selected and OK starts disabled.
			buttonOk.Enabled = treeViewEntities.SelectedNode != null;
		}

		public Entity GetSelectedEntity()
		{
			// Only valid once a node is selected, which an enabled OK button ensures.
			Trace.Assert( treeViewEntities.SelectedNode != null );
			if( allowChooseNull && treeViewEntities.SelectedNode == nullNode )
				return null;
			return (Entity)treeViewEntities.SelectedNode.Tag;
		}

		private void treeViewEntities_NodeMouseDoubleClick( object sender, TreeNodeMouseClickEventArgs args )
		{
			// A double-click on any node other than the current selection does nothing.
			if( args.Node != treeViewEntities.SelectedNode )
				return;
			if( buttonOk.Enabled )
			{
				DialogResult = DialogResult.OK;
				Close();
			}
		}

		private void treeViewEntities_KeyDown( object sender, KeyEventArgs e )
		{
			if( e.KeyCode == Keys.Enter )
			{
				if( buttonOk.Enabled )
				{
					DialogResult = DialogResult.OK;
					Close();
				}
			}
		}

		private void treeViewEntities_AfterSelect( object sender, TreeViewEventArgs e )
		{
			if( e.Node != null )
			{
				if( allowChooseNull && e.Node == nullNode )
				{
					buttonOk.Enabled = true;
					return;
				}
				// Entity nodes carry their entity in Tag, so a node without one keeps OK disabled.
				buttonOk.Enabled = e.Node.Tag != null;
			}
			else
				buttonOk.Enabled = false;
		}

		class NodeSorter : System.Collections.IComparer
		{
			public int Compare( object x, object y )
			{
				TreeNode first = (TreeNode)x;
				TreeNode second = (TreeNode)y;

				// Returning 1 for a leaf against a node with children sorts nodes with children
				// first.
				if( first.Nodes.Count == 0 && second.Nodes.Count > 0 )
					return 1;
				if( first.Nodes.Count > 0 && second.Nodes.Count == 0 )
					return -1;

				return first.Text.CompareTo( second.Text );
			}
		}
	}
}

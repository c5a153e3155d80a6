/*
 * Provides a modal picker that chooses which logic action fills one slot of a logic method, either
 * directly inside a method or as a child of another action. InitializeForm builds a tree of every
 * allowed choice from the parent method, the parent action, the needed return type and the
 * dot-path flag. It marks the node that matches the current action in bold. ChooseSelectedNode
 * turns a picked node into a new action entity created under the parent, and RefreshDetails shows
 * that entity's linked text. OnClosing keeps or discards the result according to DialogResult, and
 * pops the shared navigation stack that InitializeForm pushed.
 */
namespace LogicActionEditor
{
	/// <summary>
	/// The current choice is tracked by two fields that are updated together: actionInstance and
	/// selectedNodeFontNode, the bold tree node that stands for it.
	/// </summary>
	internal class ActionEditorForm : System.Windows.Forms.Form
	{
		/// <summary>
		/// Context set by the constructors; parentMethod is always set, parentAction only when the
		/// slot belongs to another action.
		/// </summary>
		Engine.EntitySystem.LogicSystem.LogicDesignerMethod parentMethod;
		Engine.EntitySystem.LogicSystem.LogicAction parentAction;
		System.Type needType;
		/// <summary>
		/// When true, the slot follows a value of parentAction, and the tree lists members of that
		/// value's type instead of the normal sections.
		/// </summary>
		bool dotPathAction;

		/// <summary>
		/// The action passed in when the dialog opened. OnClosing compares it with actionInstance
		/// to tell an action created here from the one the dialog started with.
		/// </summary>
		Engine.EntitySystem.LogicSystem.LogicAction startAction;
		/// <summary>
		/// The action currently chosen; null means no action, which the null-value node represents.
		/// ChooseSelectedNode replaces it, and GetActionInstance returns it.
		/// </summary>
		Engine.EntitySystem.LogicSystem.LogicAction actionInstance;
		/// <summary>
		/// Link text handed from the LinkClicked handler to timer1_Tick, which consumes it and sets
		/// it back to null.
		/// </summary>
		string clickedLinkText;
		/// <summary>
		/// Bold variant of the tree font, built in InitializeForm and disposed in Dispose; it is
		/// applied only to selectedNodeFontNode.
		/// </summary>
		System.Drawing.Font selectedNodeFont;
		/// <summary>
		/// Tree node that matches actionInstance. ChooseSelectedNode resets this node to the normal
		/// font before it moves the bold to another node.
		/// </summary>
		System.Windows.Forms.TreeNode selectedNodeFontNode;
		/// <summary>
		/// Set when Return is pressed in the tree. Return also activates AcceptButton (buttonOK),
		/// so OnClosing uses this flag to cancel exactly one close that follows.
		/// </summary>
		bool ignoreNextClose;
		System.ComponentModel.IContainer components;
		System.Windows.Forms.TreeView treeViewActions;
		System.Windows.Forms.Label labelClassName;
		EditorBase.RichTextBoxEx richTextBoxActionData;
		System.Windows.Forms.Button buttonOK;
		System.Windows.Forms.Button buttonCancel;
		System.Windows.Forms.Timer timer1;
		System.Windows.Forms.ImageList imageList;
		EditorBase.RichTextBoxEx richTextBoxActionInformation;
		/// <summary>
		/// Opens the dialog for a slot directly in a method; parentAction stays null, so
		/// ChooseSelectedNode creates the new action under parentMethod.
		/// </summary>
		public ActionEditorForm(Engine.EntitySystem.LogicSystem.LogicDesignerMethod parentMethod, System.Type needType, Engine.EntitySystem.LogicSystem.LogicAction action)
		{
			this.parentMethod = parentMethod;
			this.needType = needType;
			this.startAction = action;
			this.actionInstance = action;

			InitializeForm();
		}
		/// <summary>
		/// Opens the dialog for a child slot of parentAction, which must not be null because its
		/// ParentMethod is read here. With dotPathAction true, parentAction must be a
		/// LogicAllowCallDotPathAction, since InitializeForm and FillTreeItems cast it to that
		/// type.
		/// </summary>
		public ActionEditorForm(Engine.EntitySystem.LogicSystem.LogicAction parentAction, System.Type needType, bool dotPathAction, Engine.EntitySystem.LogicSystem.LogicAction action)
		{
			this.parentAction = parentAction;
			this.parentMethod = parentAction.ParentMethod;
			this.needType = needType;
			this.dotPathAction = dotPathAction;
			this.startAction = action;
			this.actionInstance = action;

			InitializeForm();
		}
		/// <summary>
		/// The order matters: InitializeComponent must create treeViewActions before its font is
		/// copied to make the bold font. FillTreeItems must set actionInstance's node before
		/// RefreshDetails runs. The Push at the end is balanced by the Pop in OnClosing.
		/// </summary>
		void InitializeForm()
		{
			InitializeComponent();

			this.Text = TextCodec.DecodeBase64Unicode("QwBoAG8AbwBzAGUAIABBAGMAdABpAG8AbgA=");
			// The title names the return type only when a real type is needed; a null type or void
			// adds nothing.
			if (this.needType != null && this.needType != typeof(void))
				this.Text += string.Format(TextCodec.DecodeBase64Unicode("IAAoAFIAZQB0AHUAcgBuACAAdAB5AHAAZQA6ACAAewAwAH0AKQA="), needType.Name);

			if (this.dotPathAction)
			{
				// This cast throws if parentAction is another action type, so the dotPathAction
				// constructor must only receive call-dot-path parents.
				var parent = (Engine.EntitySystem.LogicSystem.LogicAllowCallDotPathAction)this.parentAction;
				var returnType = parent.GetReturnType();
				if (returnType != null)
					this.Text += string.Format(TextCodec.DecodeBase64Unicode("IAAoAEMAYQBsAGwAIABNAGUAdABoAG8AZAAgAE8AZgAgACIAewAwAH0AIgAgAEMAbABhAHMAcwApAA=="), returnType.Name);
			}

			this.selectedNodeFont = new System.Drawing.Font(this.treeViewActions.Font, System.Drawing.FontStyle.Bold);
			FillTreeItems();
			RefreshDetails();

			// Cascades the dialog 20 pixels right and down from the form on top of the navigation
			// stack; the first dialog is centred on screen instead. For example, a parent at (100,
			// 80) places this form at (120, 100).
			if (MainWindowNamespace.EditorHost.Instance().GetNavigationStack().Count != 0)
			{
				var d = MainWindowNamespace.EditorHost.Instance().GetNavigationStack().Peek();
				this.Location = new System.Drawing.Point(d.Location.X + 20, d.Location.Y + 20);
			}
			else
				this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;

			MainWindowNamespace.EditorHost.Instance().GetNavigationStack().Push(this);
		}

		/// <summary>
		/// Read by the caller after the dialog closes. The value may be null when the null-value
		/// node was chosen, or when no creation branch in ChooseSelectedNode matched the picked
		/// tag.
		/// </summary>
		public Engine.EntitySystem.LogicSystem.LogicAction GetActionInstance()
		{
			return this.actionInstance;
		}

		/// <summary>
		/// Has three outcomes: it swallows one close after Return, it refuses an OK that would
		/// leave a method-level slot empty, or on any other result it discards an action created in
		/// this dialog before closing.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (this.ignoreNextClose)
			{
				this.ignoreNextClose = false;
				// Cancelling here also skips the Pop below, so the navigation stack stays in step
				// with open dialogs.
				e.Cancel = true;
				return;
			}

			if (this.DialogResult == System.Windows.Forms.DialogResult.OK)
			{
				// A slot directly in a method (no parentAction) must hold an action, so OK with
				// nothing chosen keeps the form open. Child slots accept null.
				if (this.parentAction == null && this.actionInstance == null)
				{
					e.Cancel = true;
					return;
				}
			}
			else
			{
				// Cancel, or closing the window, removes an action this dialog created: it is
				// marked deleted and then purged from the entity system. When actionInstance is
				// still startAction, nothing is deleted here.
				if (this.startAction != this.actionInstance && this.actionInstance != null)
				{
					this.actionInstance.SetDeleted();
					Engine.EntitySystem.Entities.Instance.DeleteDeletedEntities();
				}
			}

			// Reached only when the close goes ahead, which matches the single Push in
			// InitializeForm.
			MainWindowNamespace.EditorHost.Instance().GetNavigationStack().Pop();

			base.OnClosing(e);
		}

		/// <summary>
		/// Adds one section at a time. Each leaf's Tag decides what ChooseSelectedNode will create,
		/// and at most one leaf becomes the selected, bold node because it matches actionInstance.
		/// Group nodes left with no children are removed. BeginUpdate and EndUpdate keep the tree
		/// from redrawing for every insertion.
		/// </summary>
		void FillTreeItems()
		{
			treeViewActions.BeginUpdate();

			//Assign property value
			if (this.parentAction is Engine.EntitySystem.LogicSystem.LogicCallNonStaticMethodAction)
			{
				var p = (Engine.EntitySystem.LogicSystem.LogicCallNonStaticMethodAction)this.parentAction;
				// The assign choice appears only when the parent call reads a property that exists
				// and can be written; a read-only property offers no assignment.
				if (!string.IsNullOrEmpty(p.PropertyName) && p.SystemProperty != null && p.SystemProperty.CanWrite)
				{
					var node = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode("PQAgACgAQQBzAHMAaQBnAG4AKQA="), 0, 0);
					node.Tag = TextCodec.DecodeBase64Unicode("PQBQAHIAbwBwAGUAcgB0AHkA");
					this.treeViewActions.Nodes.Add(node);

					if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicAssignPropertyAction)
					{
						this.treeViewActions.SelectedNode = node;
						EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
						node.NodeFont = this.selectedNodeFont;
						this.selectedNodeFontNode = node;
					}
				}
			}

			if (this.parentAction is Engine.EntitySystem.LogicSystem.LogicCallStaticSystemMethodAction)
			{
				var p = (Engine.EntitySystem.LogicSystem.LogicCallStaticSystemMethodAction)this.parentAction;
				if (!string.IsNullOrEmpty(p.PropertyName) && p.SystemProperty != null && p.SystemProperty.CanWrite)
				{
					var node = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode("PQAgACgAQQBzAHMAaQBnAG4AKQA="), 0, 0);
					node.Tag = TextCodec.DecodeBase64Unicode("PQBQAHIAbwBwAGUAcgB0AHkA");
					this.treeViewActions.Nodes.Add(node);

					if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicAssignPropertyAction)
					{
						this.treeViewActions.SelectedNode = node;
						EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
						node.NodeFont = this.selectedNodeFont;
						this.selectedNodeFontNode = node;
					}
				}
			}

			//Assign variable value
			if (this.parentAction is Engine.EntitySystem.LogicSystem.LogicGetVariableAction)
			{
				var p = (Engine.EntitySystem.LogicSystem.LogicGetVariableAction)this.parentAction;
				// A get-variable parent needs a variable name before its value can be assigned.
				if (!string.IsNullOrEmpty(p.VariableName))
				{
					var node = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode("PQAgACgAQQBzAHMAaQBnAG4AKQA="), 0, 0);
					node.Tag = TextCodec.DecodeBase64Unicode("PQBWAGEAcgBpAGEAYgBsAGUA");
					this.treeViewActions.Nodes.Add(node);

					if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicAssignVariableAction)
					{
						this.treeViewActions.SelectedNode = node;
						EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
						node.NodeFont = this.selectedNodeFont;
						this.selectedNodeFontNode = node;
					}
				}
			}

			// In the normal branch, choices are grouped under section nodes. In the dot-path
			// branch, members of the parent's return type are added flat at the root.
			if (!this.dotPathAction)
			{
				//Get entity
				{
					var node = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode("RwBlAHQAIABFAG4AdABpAHQAeQA="), 13, 13);
					node.Tag = TextCodec.DecodeBase64Unicode("");
					this.treeViewActions.Nodes.Add(node);

					if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicCallGetEntityMethodAction)
					{
						this.treeViewActions.SelectedNode = node;
						EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
						node.NodeFont = this.selectedNodeFont;
						this.selectedNodeFontNode = node;
					}
				}

				//This members
				{
					var methodsNode = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode("VABoAGkAcwAgAE0AZQBtAGIAZQByAHMA"), 1, 1);
					this.treeViewActions.Nodes.Add(methodsNode);

					var parent = this.parentMethod.ParentClass;

					//Owner
					var entity = this.parentMethod.ParentClass as Engine.EntitySystem.LogicEntityClass;
					if (entity != null)
					{
						var node = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode("TwB3AG4AZQByAA=="), 12, 12);
						node.Tag = TextCodec.DecodeBase64Unicode("");
						methodsNode.Nodes.Add(node);

						// The owner node is marked chosen only when the current this-call action
						// was set up as the owner property, not as a method call.
						if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicCallThisMethodAction)
						{
							var logicMethodAction = (Engine.EntitySystem.LogicSystem.LogicCallThisMethodAction)this.actionInstance;
							if (logicMethodAction.EntityOwnerProperty)
							{
								this.treeViewActions.SelectedNode = node;
								EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
								node.NodeFont = this.selectedNodeFont;
								this.selectedNodeFontNode = node;
							}
						}
					}

					// Entity event methods are excluded from the callable list. The rest are
					// sorted by name with string.Compare, so for example "Update", "apply" and
					// "Init" are listed as "apply", "Init", "Update".
					var thisMethods = new System.Collections.Generic.List<Engine.EntitySystem.LogicMethod>();
					foreach (Engine.EntitySystem.LogicMethod m in parent.Methods)
					{
						if (!m.IsEntityEventMethod)
							thisMethods.Add(m);
					}
					Engine.Utils.ListUtils.SelectionSort(thisMethods, delegate (Engine.EntitySystem.LogicMethod o1, Engine.EntitySystem.LogicMethod o2)
					{
						return string.Compare(o1.MethodName, o2.MethodName);
					});

					foreach (Engine.EntitySystem.LogicMethod method in thisMethods)
					{
						string text = method.ToString(true);
						var node = new System.Windows.Forms.TreeNode(text, 2, 2);
						// The LogicMethod tag is handled in ChooseSelectedNode, which creates a
						// this-call or a static user call depending on whether the method's class
						// is an entity class.
						node.Tag = method;
						methodsNode.Nodes.Add(node);

						if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicCallThisMethodAction)
						{
							var process = (Engine.EntitySystem.LogicSystem.LogicCallThisMethodAction)this.actionInstance;
							if (process.LogicMethod == method)
							{
								this.treeViewActions.SelectedNode = node;
								EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
								node.NodeFont = this.selectedNodeFont;
								this.selectedNodeFontNode = node;
							}
						}
					}

					//Variables
					var variables = new System.Collections.Generic.List<Engine.EntitySystem.LogicVariable>();
					foreach (var variable in this.parentMethod.ParentClass.Variables)
						variables.Add(variable);
					Engine.Utils.ListUtils.SelectionSort(variables, delegate (Engine.EntitySystem.LogicVariable o1, Engine.EntitySystem.LogicVariable o2)
					{
						return string.Compare(o1.VariableName, o2.VariableName);
					});

					foreach (Engine.EntitySystem.LogicVariable variable in variables)
					{
						var node = new System.Windows.Forms.TreeNode(variable.VariableName, 3, 3);
						node.Tag = variable;
						methodsNode.Nodes.Add(node);

						if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicGetVariableAction)
						{
							var process = (Engine.EntitySystem.LogicSystem.LogicGetVariableAction)this.actionInstance;
							if (process.VariableName == variable.Name)
							{
								this.treeViewActions.SelectedNode = node;
								EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
								node.NodeFont = this.selectedNodeFont;
								this.selectedNodeFontNode = node;
							}
						}
					}

					// Drops the section when the class has no owner, no callable methods and no
					// variables.
					if (methodsNode.Nodes.Count == 0)
						methodsNode.Remove();
				}

				//Program Control
				if (this.needType == null || this.needType == typeof(void))
				{
					var methodsNode = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode("QwBvAG4AdAByAG8AbAA="), 6, 6);
					this.treeViewActions.Nodes.Add(methodsNode);

					var if2 = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode("SQBmAC8AVABoAGUAbgAvAEUAbABzAGUA"), 7, 7);//"If/Then/Else"
					if2.Tag = TextCodec.DecodeBase64Unicode("SQBmAC8AVABoAGUAbgAvAEUAbABzAGUA");//"If/Then/Else"
					methodsNode.Nodes.Add(if2);

					var loop = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode(""), 8, 8);
					loop.Tag = TextCodec.DecodeBase64Unicode("");
					methodsNode.Nodes.Add(loop);

					var returnNode = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode("UgBlAHQAdQByAG4A"), 9, 9);
					returnNode.Tag = TextCodec.DecodeBase64Unicode("UgBlAHQAdQByAG4A");
					methodsNode.Nodes.Add(returnNode);

					// Of the control choices, only Return is matched back to an existing action
					// and marked chosen.
					if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicReturnAction)
					{
						this.treeViewActions.SelectedNode = returnNode;
						EditorBase.TreeViewUtils.ExpandAllPathToNode(returnNode);
						returnNode.NodeFont = this.selectedNodeFont;
						this.selectedNodeFontNode = returnNode;
					}

					if (methodsNode.Nodes.Count == 0)
						methodsNode.Remove();
				}

				//local variables
				{
					var propertiesNode = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode(""), 3, 3);
					this.treeViewActions.Nodes.Add(propertiesNode);

					//Declare local variable
					if (this.needType == null || this.needType == typeof(void))
					{
						var node = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode("RABlAGMAbABhAHIAZQAgAGwAbwBjAGEAbAAgAHYAYQByAGkAYQBiAGwAZQA="), 4, 4);
						node.Tag = TextCodec.DecodeBase64Unicode("");
						propertiesNode.Nodes.Add(node);

						if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicDeclareLocalVariableAction)
						{
							this.treeViewActions.SelectedNode = node;
							EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
							node.NodeFont = this.selectedNodeFont;
							this.selectedNodeFontNode = node;
						}
					}

					// The list contains the locals that the method reports as accessible at
					// parentAction. Each one gets a LogicLocalVariable tag, which becomes a
					// get-variable action in ChooseSelectedNode.
					var localVariables = this.parentMethod.GetAccessedLocalVariables(this.parentAction);

					foreach (Engine.EntitySystem.LogicSystem.LogicLocalVariable variable in localVariables)
					{
						var node = new System.Windows.Forms.TreeNode(variable.Name + TextCodec.DecodeBase64Unicode("IAAoAGwAbwBjAGEAbAApAA=="), 3, 3);
						node.Tag = variable;
						propertiesNode.Nodes.Add(node);

						if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicGetVariableAction)
						{
							var process = (Engine.EntitySystem.LogicSystem.LogicGetVariableAction)this.actionInstance;
							if (process.VariableName == variable.Name)
							{
								this.treeViewActions.SelectedNode = node;
								EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
								node.NodeFont = this.selectedNodeFont;
								this.selectedNodeFontNode = node;
							}
						}
					}
					if (propertiesNode.Nodes.Count == 0)
						propertiesNode.Remove();
				}

				//Constant value
				if ((this.needType != null && (this.needType.IsValueType || this.needType == typeof(string))) ||
					this.parentAction is Engine.EntitySystem.LogicSystem.LogicAssignVariableAction || this.parentAction is Engine.EntitySystem.LogicSystem.LogicAssignPropertyAction)
				{
					var node = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode("QwBvAG4AcwB0AGEAbgB0AA=="), 10, 10);
					// The tag is the node's own text, which ChooseSelectedNode compares against
					// the same decoded string to create a constant action.
					node.Tag = node.Text;
					this.treeViewActions.Nodes.Add(node);

					if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicGetConstantValueAction)
					{
						this.treeViewActions.SelectedNode = node;
						EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
						node.NodeFont = this.selectedNodeFont;
						this.selectedNodeFontNode = node;
					}
				}

				//Null value
				if ((this.needType != null && (!this.needType.IsValueType || this.needType == typeof(string))) ||
					this.parentAction is Engine.EntitySystem.LogicSystem.LogicAssignVariableAction || this.parentAction is Engine.EntitySystem.LogicSystem.LogicAssignPropertyAction)
				{
					var node = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode(""), 11, 11);
					node.Tag = TextCodec.DecodeBase64Unicode("");
					this.treeViewActions.Nodes.Add(node);

					// A null current action is shown by making this node the chosen one.
					if (this.actionInstance == null)
					{
						this.treeViewActions.SelectedNode = node;
						EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
						node.NodeFont = this.selectedNodeFont;
						this.selectedNodeFontNode = node;
					}
				}

				//User static methods
				{
					// Lists static methods of every map class that is not an entity class. Each
					// class node carries its LogicClass as the tag, which ChooseSelectedNode
					// ignores, so only method leaves can be chosen.
					var classItems = new System.Collections.Generic.List<Engine.EntitySystem.LogicClass>();
					foreach (Engine.EntitySystem.LogicClass item in Engine.EntitySystem.LogicSystemManager.Instance.MapClassManager.Classes)
					{
						if (!(item is Engine.EntitySystem.LogicEntityClass))
							classItems.Add(item);
					}

					var methodsNode = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode("VQBzAGUAcgAgAFMAdABhAHQAaQBjACAATQBlAG0AYgBlAHIAcwA="), 0, 0);
					this.treeViewActions.Nodes.Add(methodsNode);

					foreach (Engine.EntitySystem.LogicClass item in classItems)
					{
						var classNode = new System.Windows.Forms.TreeNode(item.ClassName, 1, 1);
						classNode.Tag = item;
						methodsNode.Nodes.Add(classNode);

						var methods = new System.Collections.Generic.List<Engine.EntitySystem.LogicMethod>();

						foreach (Engine.EntitySystem.LogicMethod method in item.Methods)
							methods.Add(method);

						Engine.Utils.ListUtils.SelectionSort(methods, delegate (Engine.EntitySystem.LogicMethod o1, Engine.EntitySystem.LogicMethod o2)
						{
							return string.Compare(o1.MethodName, o2.MethodName);
						});

						foreach (Engine.EntitySystem.LogicMethod method in methods)
						{
							var text = method.ToString(true);
							var node = new System.Windows.Forms.TreeNode(text, 2, 2);
							node.Tag = method;
							classNode.Nodes.Add(node);

							if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicCallStaticUserMethodAction)
							{
								var logicMethodAction = (Engine.EntitySystem.LogicSystem.LogicCallStaticUserMethodAction)this.actionInstance;
								// A static user call is matched by class name and method name.
								if (logicMethodAction.ClassName == item.ClassName && logicMethodAction.MethodName == method.MethodName)
								{
									this.treeViewActions.SelectedNode = node;
									EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
									node.NodeFont = this.selectedNodeFont;
									this.selectedNodeFontNode = node;
								}
							}
						}

						// A class with no methods is removed so that no empty branch remains.
						if (classNode.Nodes.Count == 0)
							classNode.Remove();
					}

					if (methodsNode.Nodes.Count == 0)
						methodsNode.Remove();
				}

				//System
				{
					var systemNode = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode("UwB0AGEAdABpAGMAIABNAGUAbQBiAGUAcgBzAA=="), 0, 0);
					this.treeViewActions.Nodes.Add(systemNode);
					// Several system classes can share one display name; the linear search below
					// merges them under a single class node.
					foreach (Engine.EntitySystem.LogicSystem.LogicSystemClass item in Engine.EntitySystem.LogicSystem.LogicSystemClasses.Instance.Classes)
					{
						//get class name as display text
						string classDisplayText = item.GetDisplayName();

						//create or find class node
						System.Windows.Forms.TreeNode classNode = null;
						foreach (System.Windows.Forms.TreeNode node in systemNode.Nodes)
						{
							if (node.Text == classDisplayText)
							{
								classNode = node;
								break;
							}
						}
						if (classNode == null)
						{
							classNode = new System.Windows.Forms.TreeNode(classDisplayText, 1, 1);
							systemNode.Nodes.Add(classNode);
						}

						//Methods
						{
							foreach (System.Reflection.MethodInfo methodInfo in item.Methods)
							{
								// Instance methods are shown only for classes marked
								// CallStaticOverInstance. Any non-null needType, typeof(void)
								// included, hides methods that return void.
								if (!methodInfo.IsStatic && !item.CallStaticOverInstance)
									continue;
								if (this.needType != null && methodInfo.ReturnType == typeof(void))
									continue;

								string text = item.GetMethodDisplayText(methodInfo, true);
								var node = new System.Windows.Forms.TreeNode(text, 2, 2);
								// MethodTag keeps the owning system class with the method, because
								// Init needs that class's ClassType as well as the MethodInfo.
								node.Tag = new MethodTag(item, methodInfo);
								classNode.Nodes.Add(node);

								if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicCallStaticSystemMethodAction)
								{
									var logicMethodAction = (Engine.EntitySystem.LogicSystem.LogicCallStaticSystemMethodAction)this.actionInstance;
									// Matching goes through GetMethod with the stored parameter
									// type names, so among overloads with the same name only the
									// exact one is marked.
									if (logicMethodAction.ClassName == item.Name && !string.IsNullOrEmpty(logicMethodAction.MethodName) &&
										item.GetMethod(logicMethodAction.MethodName, logicMethodAction.ParameterTypeNames, false) == methodInfo)
									{
										this.treeViewActions.SelectedNode = node;
										EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
										node.NodeFont = this.selectedNodeFont;
										this.selectedNodeFontNode = node;
									}
								}
							}
						}

						//Properties
						{
							foreach (System.Reflection.PropertyInfo propertyInfo in item.Properties)
							{
								// The empty if body makes this mean: keep static getters, and keep
								// instance getters only when the class is marked
								// CallStaticOverInstance.
								if (!propertyInfo.GetGetMethod().IsStatic)
								{
									if (!propertyInfo.GetGetMethod().IsStatic && item.CallStaticOverInstance)
									{
									}
									else
										continue;
								}

								string text = item.GetPropertyDisplayText(propertyInfo, true);
								var node = new System.Windows.Forms.TreeNode(text, 12, 12);
								node.Tag = new PropertyTag(item, propertyInfo);
								classNode.Nodes.Add(node);

								if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicCallStaticSystemMethodAction)
								{
									var logicMethodAction = (Engine.EntitySystem.LogicSystem.LogicCallStaticSystemMethodAction)this.actionInstance;
									if (logicMethodAction.ClassName == item.Name && !string.IsNullOrEmpty(logicMethodAction.PropertyName) &&
										item.GetProperty(logicMethodAction.PropertyName, logicMethodAction.ParameterTypeNames, false) == propertyInfo)
									{
										this.treeViewActions.SelectedNode = node;
										EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
										node.NodeFont = this.selectedNodeFont;
										this.selectedNodeFontNode = node;
									}
								}
							}
						}

						// A class with neither static methods nor static properties left after
						// filtering is removed.
						if (classNode.Nodes.Count == 0)
							classNode.Remove();
					}

					if (systemNode.Nodes.Count == 0)
						systemNode.Remove();
				}
			}
			else
			{
				//Call as dot path
				var method = (Engine.EntitySystem.LogicSystem.LogicAllowCallDotPathAction)this.parentAction;
				// Every choice in this branch depends on the type that the parent call returns; a
				// null type offers no member choices, and at most the comment node remains.
				var returnType = method.GetReturnType();
				if (returnType != null)
				{
					var node = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode(""), 11, 11);
					node.Tag = TextCodec.DecodeBase64Unicode("");
					this.treeViewActions.Nodes.Add(node);

					if (this.actionInstance == null)
					{
						this.treeViewActions.SelectedNode = node;
						EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
						node.NodeFont = this.selectedNodeFont;
						this.selectedNodeFontNode = node;
					}

					//type casts
					if (!returnType.IsValueType && returnType != typeof(string))
					{
						var asNode = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode("YQBzAA=="), 0, 0);
						asNode.Tag = asNode.Text;
						this.treeViewActions.Nodes.Add(asNode);

						if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicCallAsIsMethodAction)
						{
							var process = (Engine.EntitySystem.LogicSystem.LogicCallAsIsMethodAction)this.actionInstance;
							if (process.AsCast)
							{
								this.treeViewActions.SelectedNode = asNode;
								EditorBase.TreeViewUtils.ExpandAllPathToNode(asNode);
								asNode.NodeFont = this.selectedNodeFont;
								this.selectedNodeFontNode = asNode;
							}
						}

						var isNode = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode(""), 0, 0);
						isNode.Tag = isNode.Text;
						this.treeViewActions.Nodes.Add(isNode);

						if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicCallAsIsMethodAction)
						{
							var process = (Engine.EntitySystem.LogicSystem.LogicCallAsIsMethodAction)this.actionInstance;
							if (!process.AsCast)
							{
								this.treeViewActions.SelectedNode = isNode;
								EditorBase.TreeViewUtils.ExpandAllPathToNode(isNode);
								isNode.NodeFont = this.selectedNodeFont;
								this.selectedNodeFontNode = isNode;
							}
						}
					}

					//instance methods
					{
						// The system class is looked up by the short type name, and the BaseClass
						// chain is walked so inherited instance methods are listed too. The raw
						// MethodInfo tag leads to a non-static call action in ChooseSelectedNode.
						var classItem = Engine.EntitySystem.LogicSystem.LogicSystemClasses.Instance.GetByName(returnType.Name);
						while (classItem != null)
						{
							foreach (System.Reflection.MethodInfo methodInfo in classItem.Methods)
							{
								if (!methodInfo.IsStatic)
								{
									string text = classItem.GetMethodDisplayText(methodInfo, true);
									var methodNode = new System.Windows.Forms.TreeNode(text, 2, 2);
									methodNode.Tag = methodInfo;
									this.treeViewActions.Nodes.Add(methodNode);

									if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicCallNonStaticMethodAction)
									{
										var process = (Engine.EntitySystem.LogicSystem.LogicCallNonStaticMethodAction)this.actionInstance;
										if (!string.IsNullOrEmpty(process.MethodName))
										{
											if (classItem.GetMethod(process.MethodName, process.ParameterTypeNames, false) == methodInfo)
											{
												this.treeViewActions.SelectedNode = methodNode;
												EditorBase.TreeViewUtils.ExpandAllPathToNode(methodNode);
												methodNode.NodeFont = this.selectedNodeFont;
												this.selectedNodeFontNode = methodNode;
											}
										}
									}
								}
							}

							classItem = classItem.BaseClass;
						}
					}

					//properties
					{
						// This walks the same base-class chain as for methods, and skips
						// properties whose getter is static.
						var classItem = Engine.EntitySystem.LogicSystem.LogicSystemClasses.Instance.GetByName(returnType.Name);
						while (classItem != null)
						{
							foreach (System.Reflection.PropertyInfo propertyInfo in classItem.Properties)
							{
								if (propertyInfo.GetGetMethod().IsStatic)
									continue;

								string text = classItem.GetPropertyDisplayText(propertyInfo, true);
								var propertyNode = new System.Windows.Forms.TreeNode(text, 12, 12);
								propertyNode.Tag = propertyInfo;
								this.treeViewActions.Nodes.Add(propertyNode);

								if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicCallNonStaticMethodAction)
								{
									var process = (Engine.EntitySystem.LogicSystem.LogicCallNonStaticMethodAction)this.actionInstance;
									if (!string.IsNullOrEmpty(process.PropertyName) &&
										classItem.GetProperty(process.PropertyName, process.ParameterTypeNames, false) == propertyInfo)
									{
										this.treeViewActions.SelectedNode = propertyNode;
										EditorBase.TreeViewUtils.ExpandAllPathToNode(propertyNode);
										propertyNode.NodeFont = this.selectedNodeFont;
										this.selectedNodeFontNode = propertyNode;
									}
								}
							}

							classItem = classItem.BaseClass;
						}
					}

					//events
					{
						// Events come from the class type's reflected events. An event is shown
						// only if its first LogicSystemBrowsableAttribute, searched with
						// inheritance, exists and is marked browsable.
						var systemClass = Engine.EntitySystem.LogicSystem.LogicSystemClasses.Instance.GetByName(returnType.Name);
						if (systemClass != null)
						foreach (System.Reflection.EventInfo eventInfo in systemClass.ClassType.GetEvents())
						{
							Engine.LogicSystemBrowsableAttribute[] attributes = (Engine.LogicSystemBrowsableAttribute[])eventInfo.GetCustomAttributes(typeof(Engine.LogicSystemBrowsableAttribute), true);
							if (attributes.Length != 0 && attributes[0].Browsable)
							{
								var eventNode = new System.Windows.Forms.TreeNode(eventInfo.Name, 14, 14);
								eventNode.Tag = eventInfo;
								this.treeViewActions.Nodes.Add(eventNode);

								if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicEventAction)
								{
									var process = (Engine.EntitySystem.LogicSystem.LogicEventAction)this.actionInstance;
									if (process.EventName == eventInfo.Name)
									{
										this.treeViewActions.SelectedNode = eventNode;
										EditorBase.TreeViewUtils.ExpandAllPathToNode(eventNode);
										eventNode.NodeFont = this.selectedNodeFont;
										this.selectedNodeFontNode = eventNode;
									}
								}
							}
						}
					}
				}
			}

			//Comment
			if (this.parentAction == null || this.parentAction.GetChildBrowsableItems() != null)
			{
				var node = new System.Windows.Forms.TreeNode(TextCodec.DecodeBase64Unicode(""), 0, 0);
				node.Tag = TextCodec.DecodeBase64Unicode("");
				this.treeViewActions.Nodes.Add(node);
				if (this.actionInstance is Engine.EntitySystem.LogicSystem.LogicCommentAction)
				{
					this.treeViewActions.SelectedNode = node;
					EditorBase.TreeViewUtils.ExpandAllPathToNode(node);
					node.NodeFont = this.selectedNodeFont;
					this.selectedNodeFontNode = node;
				}
			}

			treeViewActions.EndUpdate();
		}

		/// <summary>
		/// Clears the label and the details box, then fills them from actionInstance. It runs after
		/// the tree is filled, after each choice, and after a context-menu edit changes the action.
		/// </summary>
		internal void RefreshDetails()
		{
			labelClassName.Text = "";
			richTextBoxActionData.Text = "";

			if (this.actionInstance != null)
			{
				labelClassName.Text = this.actionInstance.Type.FullName;
				var linkedText = this.actionInstance.GetLinkedText(true);
				LogicMethodEditor.MethodEditorForm.WriteLinkedText(this.richTextBoxActionData, linkedText);
			}
		}

		private void richTextBoxActionData_LinkClicked(object sender, System.Windows.Forms.LinkClickedEventArgs e)
		{
			if (this.actionInstance == null)
				return;

			string linkText = e.LinkText;
			// Keeps the text after the first '#'. For example, "link#Value" becomes "Value". With
			// no '#', IndexOf returns -1, so Substring(0) keeps the whole text.
			linkText = linkText.Substring(linkText.IndexOf('#') + 1);

			this.clickedLinkText = linkText;
		}

		/// <summary>
		/// Runs every 10 ms and handles at most one pending link. The field is cleared before the
		/// menu is shown, so a later tick cannot handle the same click again.
		/// </summary>
		private void timer1_Tick(object sender, System.EventArgs e)
		{
			if (string.IsNullOrEmpty(this.clickedLinkText))
				return;
			string linkText = this.clickedLinkText;
			this.clickedLinkText = null;

			if (this.actionInstance == null)
				return;

			// The details are rebuilt only when the context menu reports that it changed the
			// action.
			if (LogicEditorDialogs.LogicActionEditor.ShowActionContextMenu(this.actionInstance, linkText, richTextBoxActionData))
				RefreshDetails();
		}

		private void treeViewActions_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == System.Windows.Forms.MouseButtons.Left)
			{
				System.Windows.Forms.TreeNode node = this.treeViewActions.GetNodeAt(e.Location);
				if (node != null)
				{
					// The first click of a double-click already selects the node, so acting only
					// on the selected node keeps a double-click on empty space or on another row
					// from choosing anything.
					if (node == this.treeViewActions.SelectedNode)
						ChooseSelectedNode();
				}
			}
		}

		private void treeViewActions_PreviewKeyDown(object sender, System.Windows.Forms.PreviewKeyDownEventArgs e)
		{
			if (e.KeyCode == System.Windows.Forms.Keys.Return)
			{
				if (this.treeViewActions.SelectedNode != null)
				{
					// The flag is set before choosing. If ChooseSelectedNode only switches the
					// choice, the close triggered by the accept button is swallowed; if it
					// confirms, it clears the flag itself.
					this.ignoreNextClose = true;
					ChooseSelectedNode();
				}
			}
		}

		/// <summary>
		/// Picking the node that is already bold confirms and closes with OK. Picking any other
		/// node deletes the current action and creates the action that matches the node's tag under
		/// parentAction, or under parentMethod when there is no parent action. It then moves the
		/// bold font and refreshes the details.
		/// </summary>
		void ChooseSelectedNode()
		{
			System.Windows.Forms.TreeNode selectedNode = this.treeViewActions.SelectedNode;
			object tag = selectedNode.Tag;

			// Only leaf tags of these types can be chosen. Section nodes with no tag, and user
			// class nodes tagged with a LogicClass, are ignored.
			if (!(tag is Engine.EntitySystem.LogicSystem.LogicLocalVariable || tag is System.Reflection.MethodInfo ||
				tag is System.Reflection.PropertyInfo || tag is Engine.EntitySystem.LogicMethod || tag is Engine.EntitySystem.LogicVariable ||
				tag is MethodTag || tag is PropertyTag || tag is System.Reflection.EventInfo || tag is string))
				return;

			if (this.selectedNodeFontNode == selectedNode)
			{
				this.ignoreNextClose = false;
				this.DialogResult = System.Windows.Forms.DialogResult.OK;
				this.Close();
				return;
			}

			this.treeViewActions.BeginUpdate();
			if (this.selectedNodeFontNode != null)
				this.selectedNodeFontNode.NodeFont = this.treeViewActions.Font;

			// The action being replaced is deleted at once, even when it is startAction, so the
			// previous choice does not stay in the entity system.
			if (this.actionInstance != null)
			{
				this.actionInstance.SetDeleted();
				Engine.EntitySystem.Entities.Instance.DeleteDeletedEntities();
			}

			this.selectedNodeFontNode = selectedNode;
			this.actionInstance = null;

			Engine.EntitySystem.Entity parent = this.parentAction;
			if (parent == null)
				parent = this.parentMethod;
			if (parent == null)
				Engine.Log.Fatal(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAEEAYwB0AGkAbwBuAEYAbwByAG0AOgAgAEMAaABvAG8AcwBlAEEAYwB0AGkAbwBuAE4AbwBkAGUAOgAgAHAAYQByAGUAbgB0ACAAPQAgAG4AdQBsAGwA"));//"LogicActionForm: ChooseActionNode: parent = null"

			// The checks below are independent ifs, not else-ifs. Every branch that matches
			// assigns actionInstance, and if none matches, actionInstance stays null.
			string tagText = tag as string;

			//assign property value
			if (tagText == TextCodec.DecodeBase64Unicode("PQBQAHIAbwBwAGUAcgB0AHkA"))//"=Property"
				this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAEEAcwBzAGkAZwBuAFAAcgBvAHAAZQByAHQAeQBBAGMAdABpAG8AbgA="), parent);//"LogicAssignPropertyAction"

			//assign variable value
			if (tagText == TextCodec.DecodeBase64Unicode("PQBWAGEAcgBpAGEAYgBsAGUA"))//"=Variable"
				this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode(""), parent);

			if (!this.dotPathAction)
			{
				{
					// Class variables and locals both become a get-variable action that stores
					// only the variable's name.
					var variable = tag as Engine.EntitySystem.LogicVariable;
					if (variable != null)
					{
						//get variable value
						this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAEcAZQB0AFYAYQByAGkAYQBiAGwAZQBBAGMAdABpAG8AbgA="), parent);//"LogicGetVariableAction"
						var process = (Engine.EntitySystem.LogicSystem.LogicGetVariableAction)this.actionInstance;
						process.VariableName = variable.VariableName;
					}
				}

				//local variable value
				{
					var localVariable = tag as Engine.EntitySystem.LogicSystem.LogicLocalVariable;
					if (localVariable != null)
					{
						this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode(""), parent);
						var process = (Engine.EntitySystem.LogicSystem.LogicGetVariableAction)this.actionInstance;
						process.VariableName = localVariable.Name;
					}
				}

				//static system method
				{
					var method = tag as MethodTag;
					if (method != null)
					{
						this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAEMAYQBsAGwAUwB0AGEAdABpAGMAUwB5AHMAdABlAG0ATQBlAHQAaABvAGQAQQBjAHQAaQBvAG4A"), parent);//"LogicCallStaticSystemMethodAction"
						var process = (Engine.EntitySystem.LogicSystem.LogicCallStaticSystemMethodAction)this.actionInstance;
						process.Init(method.SystemClass.ClassType, method.MethodInfo);
					}
				}

				//static system property
				{
					var property = tag as PropertyTag;
					if (property != null)
					{
						this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAEMAYQBsAGwAUwB0AGEAdABpAGMAUwB5AHMAdABlAG0ATQBlAHQAaABvAGQAQQBjAHQAaQBvAG4A"), parent);//"LogicCallStaticSystemMethodAction"
						var process = (Engine.EntitySystem.LogicSystem.LogicCallStaticSystemMethodAction)this.actionInstance;
						process.Init(property.SystemClass.ClassType, property.PropertyInfo);
					}
				}

				//entity owner
				if (tagText == TextCodec.DecodeBase64Unicode(""))
				{
					this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode(""), parent);
					((Engine.EntitySystem.LogicSystem.LogicCallThisMethodAction)this.actionInstance).InitAsEntityOwnerProperty();
				}

				//this methods
				if (tag is Engine.EntitySystem.LogicMethod)
				{
					var method = (Engine.EntitySystem.LogicMethod)tag;
					if (method.ParentClass is Engine.EntitySystem.LogicEntityClass)
					{
						this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAEMAYQBsAGwAVABoAGkAcwBNAGUAdABoAG8AZABBAGMAdABpAG8AbgA="), parent);//"LogicCallThisMethodAction"
						var action = (Engine.EntitySystem.LogicSystem.LogicCallThisMethodAction)this.actionInstance;
						// The method's ParentClass is checked twice, once per branch, so exactly
						// one of these two branches handles any LogicMethod tag.
						action.Init(method);
					}
				}

				//static methods
				if (tag is Engine.EntitySystem.LogicMethod)
				{
					var method = (Engine.EntitySystem.LogicMethod)tag;
					if (!(method.ParentClass is Engine.EntitySystem.LogicEntityClass))
					{
						this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAEMAYQBsAGwAUwB0AGEAdABpAGMAVQBzAGUAcgBNAGUAdABoAG8AZABBAGMAdABpAG8AbgA="), parent);//"LogicCallStaticUserMethodAction"
						var action = (Engine.EntitySystem.LogicSystem.LogicCallStaticUserMethodAction)this.actionInstance;
						action.Init(method);
					}
				}

				//constant value
				if (tagText == TextCodec.DecodeBase64Unicode("QwBvAG4AcwB0AGEAbgB0AA=="))//"Constant"
				{
					this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAEcAZQB0AEMAbwBuAHMAdABhAG4AdABWAGEAbAB1AGUAQQBjAHQAaQBvAG4A"), parent);//"LogicGetConstantValueAction"
					var valueAction = (Engine.EntitySystem.LogicSystem.LogicGetConstantValueAction)this.actionInstance;
					// The constant takes the needed type by default. Under an assign parent, the
					// type is taken from what is being assigned to: the variable's return type, or
					// the property call's return type. The cast on the next line throws if an
					// assign-variable action sits under anything other than a get-variable action.
					valueAction.ValueType = this.needType;
					var assignVariableAction = this.parentAction as Engine.EntitySystem.LogicSystem.LogicAssignVariableAction;
					if (assignVariableAction != null)
						valueAction.ValueType = ((Engine.EntitySystem.LogicSystem.LogicGetVariableAction)assignVariableAction.Parent).GetReturnType();
					var assignPropertyAction = this.parentAction as Engine.EntitySystem.LogicSystem.LogicAssignPropertyAction;
					if (assignPropertyAction != null)
					{
						if (assignPropertyAction.Parent is Engine.EntitySystem.LogicSystem.LogicCallNonStaticMethodAction)
							valueAction.ValueType = ((Engine.EntitySystem.LogicSystem.LogicCallNonStaticMethodAction)assignPropertyAction.Parent).GetReturnType();
						if (assignPropertyAction.Parent is Engine.EntitySystem.LogicSystem.LogicCallStaticSystemMethodAction)
							valueAction.ValueType = ((Engine.EntitySystem.LogicSystem.LogicCallStaticSystemMethodAction)assignPropertyAction.Parent).GetReturnType();
					}
				}

				if (tagText == TextCodec.DecodeBase64Unicode("UgBlAHQAdQByAG4A"))//"Return"
				{
					this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAFIAZQB0AHUAcgBuAEEAYwB0AGkAbwBuAA=="), parent);//"LogicReturnAction"
				}

				if (tagText == TextCodec.DecodeBase64Unicode(""))
				{
					this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode(""), parent);
				}

				if (tagText == TextCodec.DecodeBase64Unicode(""))
				{
					this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAFMAZQB0AFYAYQByAGkAYQBiAGwAZQBWAGEAbAB1AGUAQQBjAHQAaQBvAG4A"), parent);//"LogicSetVariableValueAction"
				}

				if (tagText == TextCodec.DecodeBase64Unicode("SQBmAC8AVABoAGUAbgAvAEUAbABzAGUA"))//"If/Then/Else"
				{
					this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAEMAbwBuAGQAaQB0AGkAbwBuAEEAYwB0AGkAbwBuAA=="), parent);//"LogicConditionAction"
				}

				if (tagText == TextCodec.DecodeBase64Unicode(""))
				{
					this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode(""), parent);
				}

				if (tagText == TextCodec.DecodeBase64Unicode(""))
				{
					this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAEQAZQBjAGwAYQByAGUATABvAGMAYQBsAFYAYQByAGkAYQBiAGwAZQBBAGMAdABpAG8AbgA="), parent);//"LogicDeclareLocalVariableAction"
				}
			}
			else
			{
				//as value
				if (tagText == TextCodec.DecodeBase64Unicode("YQBzAA=="))//"as"
				{
					// Both cast choices create the same action type; the argument to Init selects
					// an as cast (true) or an is test (false).
					this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(Engine.EntitySystem.EntityTypes.Instance.GetByName(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAEMAYQBsAGwAQQBzAEkAcwBNAGUAdABoAG8AZABBAGMAdABpAG8AbgA=")), parent);//"LogicCallAsIsMethodAction"
					var action = (Engine.EntitySystem.LogicSystem.LogicCallAsIsMethodAction)this.actionInstance;
					action.Init(true);
				}

				if (tagText == TextCodec.DecodeBase64Unicode(""))
				{
					this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode(""), parent);
					var action = (Engine.EntitySystem.LogicSystem.LogicCallAsIsMethodAction)this.actionInstance;
					action.Init(false);
				}

				//instance methods
				var methodInfo = tag as System.Reflection.MethodInfo;
				if (methodInfo != null)
				{
					this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAEMAYQBsAGwATgBvAG4AUwB0AGEAdABpAGMATQBlAHQAaABvAGQAQQBjAHQAaQBvAG4A"), parent);//"LogicCallNonStaticMethodAction"
					var process = (Engine.EntitySystem.LogicSystem.LogicCallNonStaticMethodAction)this.actionInstance;
					process.Init(methodInfo);
				}

				//properties
				var propertyInfo = tag as System.Reflection.PropertyInfo;
				if (propertyInfo != null)
				{
					this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAEMAYQBsAGwATgBvAG4AUwB0AGEAdABpAGMATQBlAHQAaABvAGQAQQBjAHQAaQBvAG4A"), parent);//"LogicCallNonStaticMethodAction"
					var process = (Engine.EntitySystem.LogicSystem.LogicCallNonStaticMethodAction)this.actionInstance;
					process.Init(propertyInfo);
				}

				//events
				var eventInfo = tag as System.Reflection.EventInfo;
				if (eventInfo != null)
				{
					this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode("TABvAGcAaQBjAEUAdgBlAG4AdABBAGMAdABpAG8AbgA="), parent);//"LogicEventAction"
					var process = (Engine.EntitySystem.LogicSystem.LogicEventAction)this.actionInstance;
					process.EventName = eventInfo.Name;
				}
			}

			//comment
			if (tagText == TextCodec.DecodeBase64Unicode(""))
			{
				this.actionInstance = (Engine.EntitySystem.LogicSystem.LogicAction)Engine.EntitySystem.Entities.Instance.Create(TextCodec.DecodeBase64Unicode(""), parent);
			}

			// PostCreate runs after the fields have been set by Init, or by direct assignment
			// above.
			if (this.actionInstance != null)
				this.actionInstance.PostCreate();

			// The bold moves to the picked node even when no action was created, as with the
			// null-value node.
			this.selectedNodeFontNode = selectedNode;
			this.selectedNodeFontNode.NodeFont = this.selectedNodeFont;
			treeViewActions.EndUpdate();
			RefreshDetails();
		}

		private void ActionEditorForm_Load(object sender, System.EventArgs e)
		{
			this.treeViewActions.BeginUpdate();
			this.treeViewActions.EndUpdate();
		}

		/// <summary>
		/// Section nodes have no tag and leave the information box empty; any tagged node shows its
		/// text followed by a fixed line.
		/// </summary>
		private void treeViewActions_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			this.richTextBoxActionInformation.Text = "";
			System.Windows.Forms.TreeNode node = this.treeViewActions.SelectedNode;
			if (node == null)
				return;

			if (node.Tag == null)
				return;

			this.richTextBoxActionInformation.Text = node.Text + TextCodec.DecodeBase64Unicode("CgBEAGUAcwBjAHIAaQBwAHQAaQBvAG4AIABuAGUAZQBkACAAaABlAHIAZQA=");
		}

		/// <summary>
		/// The bold font is created outside the designer container, so it is disposed here
		/// separately. The image list and the timer are disposed through components.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			if (disposing)
				this.selectedNodeFont.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// The image indices that FillTreeItems passes to TreeNode refer to positions in imageList.
		/// The timer is enabled from the start, and the OK and Cancel buttons set DialogResult as
		/// the form's accept and cancel buttons.
		/// </summary>
		void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActionEditorForm));
			this.treeViewActions = new System.Windows.Forms.TreeView();
			this.imageList = new System.Windows.Forms.ImageList(this.components);
			this.labelClassName = new System.Windows.Forms.Label();
			this.richTextBoxActionData = new EditorBase.RichTextBoxEx();
			this.buttonOK = new System.Windows.Forms.Button();
			this.buttonCancel = new System.Windows.Forms.Button();
			this.timer1 = new System.Windows.Forms.Timer(this.components);
			this.richTextBoxActionInformation = new EditorBase.RichTextBoxEx();
			this.SuspendLayout();
			// 
			// treeViewActions
			// 
			this.treeViewActions.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)));
			this.treeViewActions.HideSelection = false;
			this.treeViewActions.ImageIndex = 0;
			this.treeViewActions.ImageList = this.imageList;
			this.treeViewActions.Location = new System.Drawing.Point(12, 12);
			this.treeViewActions.Name = TextCodec.DecodeBase64Unicode("dAByAGUAZQBWAGkAZQB3AEEAYwB0AGkAbwBuAHMA");//"treeViewActions"
			this.treeViewActions.SelectedImageIndex = 0;
			this.treeViewActions.Size = new System.Drawing.Size(279, 399);
			this.treeViewActions.TabIndex = 0;
			this.treeViewActions.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.treeViewActions_MouseDoubleClick);
			this.treeViewActions.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.treeViewActions_PreviewKeyDown);
			this.treeViewActions.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewActions_AfterSelect);
			// 
			// imageList
			// 
			this.imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject(TextCodec.DecodeBase64Unicode(""))));
			this.imageList.TransparentColor = System.Drawing.Color.Magenta;
			this.imageList.Images.SetKeyName(0, "");
			this.imageList.Images.SetKeyName(1, "");
			this.imageList.Images.SetKeyName(2, "");
			this.imageList.Images.SetKeyName(3, "");
			this.imageList.Images.SetKeyName(4, "");
			this.imageList.Images.SetKeyName(5, TextCodec.DecodeBase64Unicode(""));
			this.imageList.Images.SetKeyName(6, TextCodec.DecodeBase64Unicode("UAByAG8AZwByAGEAbQBDAG8AbgB0AHIAbwBsAC4AYgBtAHAA"));//"ProgramControl.bmp"
			this.imageList.Images.SetKeyName(7, TextCodec.DecodeBase64Unicode("SQBmAFQAaABlAG4ARQBsAHMAZQAuAGIAbQBwAA=="));//"IfThenElse.bmp"
			this.imageList.Images.SetKeyName(8, TextCodec.DecodeBase64Unicode(""));
			this.imageList.Images.SetKeyName(9, TextCodec.DecodeBase64Unicode("UgBlAHQAdQByAG4ALgBiAG0AcAA="));//"Return.bmp"
			this.imageList.Images.SetKeyName(10, TextCodec.DecodeBase64Unicode("QwBvAG4AcwB0AGEAbgB0AC4AYgBtAHAA"));//"Constant.bmp"
			this.imageList.Images.SetKeyName(11, TextCodec.DecodeBase64Unicode(""));
			this.imageList.Images.SetKeyName(12, TextCodec.DecodeBase64Unicode("UAByAG8AcABlAHIAdAB5AC4AYgBtAHAA"));//"Property.bmp"
			this.imageList.Images.SetKeyName(13, TextCodec.DecodeBase64Unicode("RQBuAHQAaQB0AHkALgBiAG0AcAA="));//"Entity.bmp"
			this.imageList.Images.SetKeyName(14, TextCodec.DecodeBase64Unicode("RQB2AGUAbgB0AC4AYgBtAHAA"));//"Event.bmp"
			// 
			// labelClassName
			// 
			this.labelClassName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.labelClassName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.labelClassName.Font = new System.Drawing.Font(TextCodec.DecodeBase64Unicode("TQBpAGMAcgBvAHMAbwBmAHQAIABTAGEAbgBzACAAUwBlAHIAaQBmAA=="), 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));//"Microsoft Sans Serif"
			this.labelClassName.Location = new System.Drawing.Point(297, 12);
			this.labelClassName.Name = TextCodec.DecodeBase64Unicode("");
			this.labelClassName.Size = new System.Drawing.Size(336, 19);
			this.labelClassName.TabIndex = 1;
			this.labelClassName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// richTextBoxActionData
			// 
			this.richTextBoxActionData.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
			this.richTextBoxActionData.BackColor = System.Drawing.SystemColors.Window;
			this.richTextBoxActionData.Location = new System.Drawing.Point(297, 34);
			this.richTextBoxActionData.Name = TextCodec.DecodeBase64Unicode("cgBpAGMAaABUAGUAeAB0AEIAbwB4AEEAYwB0AGkAbwBuAEQAYQB0AGEA");//"richTextBoxActionData"
			this.richTextBoxActionData.ReadOnly = true;
			this.richTextBoxActionData.Size = new System.Drawing.Size(336, 446);
			this.richTextBoxActionData.TabIndex = 1;
			this.richTextBoxActionData.Text = "";
			this.richTextBoxActionData.LinkClicked += new System.Windows.Forms.LinkClickedEventHandler(this.richTextBoxActionData_LinkClicked);
			// 
			// buttonOK
			// 
			this.buttonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.buttonOK.Location = new System.Drawing.Point(477, 493);
			this.buttonOK.Name = TextCodec.DecodeBase64Unicode("");
			this.buttonOK.Size = new System.Drawing.Size(75, 23);
			this.buttonOK.TabIndex = 2;
			this.buttonOK.Text = TextCodec.DecodeBase64Unicode("TwBLAA==");//"OK"
			this.buttonOK.UseVisualStyleBackColor = true;
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(558, 493);
			this.buttonCancel.Name = TextCodec.DecodeBase64Unicode("");
			this.buttonCancel.Size = new System.Drawing.Size(75, 23);
			this.buttonCancel.TabIndex = 3;
			this.buttonCancel.Text = TextCodec.DecodeBase64Unicode("");
			this.buttonCancel.UseVisualStyleBackColor = true;
			// 
			// timer1
			// 
			this.timer1.Enabled = true;
			this.timer1.Interval = 10;
			this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
			// 
			// richTextBoxActionInformation
			// 
			this.richTextBoxActionInformation.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.richTextBoxActionInformation.BackColor = System.Drawing.SystemColors.Window;
			this.richTextBoxActionInformation.Location = new System.Drawing.Point(12, 417);
			this.richTextBoxActionInformation.Name = TextCodec.DecodeBase64Unicode("cgBpAGMAaABUAGUAeAB0AEIAbwB4AEEAYwB0AGkAbwBuAEkAbgBmAG8AcgBtAGEAdABpAG8AbgA=");//"richTextBoxActionInformation"
			this.richTextBoxActionInformation.ReadOnly = true;
			this.richTextBoxActionInformation.Size = new System.Drawing.Size(279, 63);
			this.richTextBoxActionInformation.TabIndex = 4;
			this.richTextBoxActionInformation.Text = "";
			// 
			// ActionEditorForm
			// 
			this.AcceptButton = this.buttonOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(645, 528);
			this.Controls.Add(this.richTextBoxActionInformation);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOK);
			this.Controls.Add(this.richTextBoxActionData);
			this.Controls.Add(this.labelClassName);
			this.Controls.Add(this.treeViewActions);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = TextCodec.DecodeBase64Unicode("");
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = TextCodec.DecodeBase64Unicode("");
			this.Load += new System.EventHandler(this.ActionEditorForm_Load);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Pairs a system class with one of its properties, so that the static-call action can be
		/// initialised with the class's ClassType.
		/// </summary>
		class PropertyTag
		{
			public Engine.EntitySystem.LogicSystem.LogicSystemClass SystemClass;
			public System.Reflection.PropertyInfo PropertyInfo;

			public PropertyTag(Engine.EntitySystem.LogicSystem.LogicSystemClass systemClass, System.Reflection.PropertyInfo propertyInfo)
			{
				this.SystemClass = systemClass;
				this.PropertyInfo = propertyInfo;
			}
		}

		/// <summary>
		/// Pairs a system class with one of its methods for the same reason as PropertyTag.
		/// </summary>
		class MethodTag
		{
			public Engine.EntitySystem.LogicSystem.LogicSystemClass SystemClass;
			public System.Reflection.MethodInfo MethodInfo;

			public MethodTag(Engine.EntitySystem.LogicSystem.LogicSystemClass systemClass, System.Reflection.MethodInfo methodInfo)
			{
				this.SystemClass = systemClass;
				this.MethodInfo = methodInfo;
			}
		}
	}
}

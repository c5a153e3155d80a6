/*
 * A modal dialog that asks the user to pick a replacement entity type for an old type name tied to
 * an entity class name, and whether to apply the choice to all. The "..." button opens a resource
 * chooser limited by TypeFilter.Matches, stores the picked type and shows it in a label. The
 * closing handler keeps the dialog open on OK until a type has been picked. After ShowDialog
 * returns OK, callers read GetSelectedType and GetApplyToAll.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
namespace EditorDialogs
{
    internal class ChangeTypeForm : Form
    {
        /// <summary>
        /// Decides which files the resource chooser lists: a path is kept only if it resolves to an
        /// entity type and, when TargetType is set, that type's runtime class is TargetType or
        /// derives from it. A null TargetType accepts every path that resolves.
        /// </summary>
        private sealed class TypeFilter
        {
            public Type TargetType;
            public bool Matches(string filePath)
            {
                Engine.EntitySystem.EntityType entityType = Engine.EntitySystem.EntityTypes.Instance.FindByFilePath(filePath);
                if (entityType == null)
                {
                    return false;
                }
                return TargetType == null || TargetType.IsAssignableFrom(entityType.GetType());
            }
        }
        private string oldTypeName;
        private string className;
        /// <summary>
        /// Stays null until a choice is confirmed in the chooser; a cancelled chooser leaves the
        /// earlier value in place.
        /// </summary>
        private Engine.EntitySystem.EntityType selectedType;
        private IContainer components;
        private CheckBox applyToAllCheckBox;
        private Button chooseTypeButton;
        private Label newTypeCaptionLabel;
        private Button okButton;
        private Button cancelButton;
        private Label messageLabel;
        private Label newTypeLabel;
        public ChangeTypeForm(string oldTypeName, string className)
        {
            InitializeComponent();
            this.oldTypeName = oldTypeName;
            this.className = className;
            messageLabel.Text = string.Format(TextCodec.DecodeBase64Unicode(""), oldTypeName, className);
        }
        private void ChooseTypeButton_Click(object sender, EventArgs e)
        {
            EditorBase.ResourceType resourceType = EditorBase.ResourceTypeManager.Instance.GetByName(TextCodec.DecodeBase64Unicode("RQBuAHQAaQB0AHkAVAB5AHAAZQA="));
            TypeFilter filter = new TypeFilter();
            filter.TargetType = null;
            // When the class name is not found, TargetType stays null, so the chooser lists every
            // entity type rather than failing.
            Engine.EntitySystem.EntityTypes.ClassInfo classInfo = Engine.EntitySystem.EntityTypes.Instance.GetClassInfoByEntityClassName(className);
            if (classInfo != null)
            {
                filter.TargetType = classInfo.TypeClassType;
            }
            using (EditorBase.ChooseResourceForm chooseResourceForm = new EditorBase.ChooseResourceForm(resourceType, false, filter.Matches, ""))
            {
                if (chooseResourceForm.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // FilePath is read inside the using block, before the chooser is disposed.
                selectedType = Engine.EntitySystem.EntityTypes.Instance.FindByFilePath(chooseResourceForm.FilePath);
            }
            newTypeLabel.Text = selectedType.ToString();
        }
        public Engine.EntitySystem.EntityType GetSelectedType()
        {
            return selectedType;
        }
        public bool GetApplyToAll()
        {
            return applyToAllCheckBox.Checked;
        }
        /// <summary>
        /// Only an OK result is checked, so Cancel and the window's close button always close. The
        /// OK button's DialogResult triggers this close, and setting e.Cancel keeps the dialog open
        /// until a type is picked.
        /// </summary>
        private void ChangeTypeForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult == System.Windows.Forms.DialogResult.OK && selectedType == null)
            {
                Engine.Log.Warning(TextCodec.DecodeBase64Unicode("WQBvAHUAIABoAGEAdgBlACAAdABvACAAYwBoAG8AbwBzAGUAIABhACAAbgBlAHcAIAB0AHkAcABlAC4A"));
                e.Cancel = true;
            }
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Besides layout, this wires the Click and FormClosing handlers and gives the OK and
        /// Cancel buttons their DialogResult values, which close the form with that result.
        /// </summary>
        private void InitializeComponent()
        {
            applyToAllCheckBox = new CheckBox();
            chooseTypeButton = new Button();
            newTypeCaptionLabel = new Label();
            okButton = new Button();
            cancelButton = new Button();
            messageLabel = new Label();
            newTypeLabel = new Label();
            SuspendLayout();
            applyToAllCheckBox.AutoSize = true;
            applyToAllCheckBox.Location = new Point(12, 169);
            applyToAllCheckBox.Name = TextCodec.DecodeBase64Unicode("YwBoAGUAYwBrAEIAbwB4AEMAaABhAG4AZwBlAEEAbABsAFMAYQBtAGUAVAB5AHAAZQBzAA==");
            applyToAllCheckBox.Size = new Size(132, 17);
            applyToAllCheckBox.TabIndex = 3;
            applyToAllCheckBox.Text = TextCodec.DecodeBase64Unicode("");
            applyToAllCheckBox.UseVisualStyleBackColor = true;
            chooseTypeButton.Location = new Point(277, 142);
            chooseTypeButton.Name = TextCodec.DecodeBase64Unicode("YgB1AHQAdABvAG4AQwBoAG8AbwBzAGUAVAB5AHAAZQA=");
            chooseTypeButton.Size = new Size(25, 20);
            chooseTypeButton.TabIndex = 2;
            chooseTypeButton.Text = TextCodec.DecodeBase64Unicode("LgAuAC4A");
            chooseTypeButton.UseVisualStyleBackColor = true;
            chooseTypeButton.Click += ChooseTypeButton_Click;
            newTypeCaptionLabel.AutoSize = true;
            newTypeCaptionLabel.Location = new Point(9, 127);
            newTypeCaptionLabel.Name = TextCodec.DecodeBase64Unicode("");
            newTypeCaptionLabel.Size = new Size(55, 13);
            newTypeCaptionLabel.TabIndex = 3;
            newTypeCaptionLabel.Text = TextCodec.DecodeBase64Unicode("");
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new Point(312, 10);
            okButton.Name = TextCodec.DecodeBase64Unicode("");
            okButton.Size = new Size(75, 23);
            okButton.TabIndex = 4;
            okButton.Text = TextCodec.DecodeBase64Unicode("TwBLAA==");
            okButton.UseVisualStyleBackColor = true;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new Point(312, 41);
            cancelButton.Name = TextCodec.DecodeBase64Unicode("");
            cancelButton.Size = new Size(75, 23);
            cancelButton.TabIndex = 5;
            cancelButton.Text = TextCodec.DecodeBase64Unicode("");
            cancelButton.UseVisualStyleBackColor = true;
            messageLabel.BorderStyle = BorderStyle.Fixed3D;
            messageLabel.Location = new Point(12, 10);
            messageLabel.Name = TextCodec.DecodeBase64Unicode("");
            messageLabel.Size = new Size(290, 106);
            messageLabel.TabIndex = 0;
            newTypeLabel.BorderStyle = BorderStyle.Fixed3D;
            newTypeLabel.Location = new Point(12, 143);
            newTypeLabel.Name = TextCodec.DecodeBase64Unicode("bABhAGIAZQBsAE4AZQB3AFQAeQBwAGUA");
            newTypeLabel.Size = new Size(259, 19);
            newTypeLabel.TabIndex = 6;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(400, 194);
            Controls.Add(newTypeLabel);
            Controls.Add(messageLabel);
            Controls.Add(cancelButton);
            Controls.Add(okButton);
            Controls.Add(newTypeCaptionLabel);
            Controls.Add(chooseTypeButton);
            Controls.Add(applyToAllCheckBox);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = TextCodec.DecodeBase64Unicode("RQBuAHQAaQB0AHkAVAB5AHAAZQBDAGgAYQBuAGcAZQBGAG8AcgBtAA==");
            StartPosition = FormStartPosition.CenterScreen;
            Text = TextCodec.DecodeBase64Unicode("RQBuAHQAaQB0AHkAVAB5AHAAZQAgAEMAaABhAG4AZwBlAA==");
            FormClosing += ChangeTypeForm_FormClosing;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

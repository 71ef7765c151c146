/*
 * A WinForms user control shows systems in a grid and reports user actions to its host through
 * three events. The host fills the grid with PopulateSystems, which writes one row per system and
 * keeps that system's id in the row's first cell Tag. Clicking a cell in the link column reads the
 * Tag back and raises OnEventSelectSystem with the id. The two buttons raise OnEventClickAddSystem
 * and OnEventClickSave. The handler for each selection change unselects the selected cell, row and
 * column, so the grid works as a list of links rather than a selectable table.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using System.ComponentModel;
using Sellano.Common.UI;
using Sellano.vAnalytics.API;
using Sellano.vAnalytics.VAS;

namespace Sellano.vAnalytics.Config
{
	public sealed class SystemListControl : ResizableUserControl
	{
		public SystemListControl()
		{
			// InitializeComponent has to run first, because InitializeUI and the resize
			// registrations use the controls it creates.
			InitializeComponent();
			InitializeUI();

			// This is all that is required to make the controls resize nicely with the form
			RegisterControlForResize(DataGridViewSystems, ResizeBehaviorType.FillHorizAndVert);
			RegisterControlForResize(buttonSystemAdd, ResizeBehaviorType.AnchorLeftBottom);
			RegisterControlForResize(buttonServerSave, ResizeBehaviorType.AnchorRightBottom);
		}

		private void InitializeUI()
		{
			// The control and the grid grow by the same 60 pixels that both buttons move down, so
			// the buttons keep their gap below the grid; for example, the add button goes from y
			// 290 to 350.
			Height += 60;
			DataGridViewSystems.Height += 60;
			buttonSystemAdd.Location = new Point(buttonSystemAdd.Location.X, buttonSystemAdd.Location.Y + 60);
			buttonServerSave.Location = new Point(buttonServerSave.Location.X, buttonServerSave.Location.Y + 60);

			DataGridViewSystems.SelectionChanged += DataGridViewSystemsSelectionChanged;
			DataGridViewSystems.CellContentClick += DataGridViewSystemsCellContentClick;
		}

		public void PopulateSystems(IEnumerable<ViSystem> systems)
		{
			// Each call replaces the list rather than appending to it, and an empty sequence
			// leaves an empty grid.
			DataGridViewSystems.Rows.Clear();
			foreach (ViSystem system in systems)
			{
				var systemName = system.name;
				var systemTypeDesc = SysDef.TypeToDesc(system.type);
				var host = system.host;
				var description = system.description;
				// The id is kept as a culture-invariant string, which the click handler turns back
				// into a long with Convert.ToInt64.
				var id = system.id.ToString(CultureInfo.InvariantCulture);
				DataGridViewSystems.Rows.Add(systemName, systemTypeDesc, host, description);
				// We are using the Tag field to stash away the system ID for the row
				var rowNum = DataGridViewSystems.Rows.Count - 1;
				// The row just added is the last one, so Count - 1 indexes it; AllowUserToAddRows
				// is false, so no blank new-row sits at the end.
				DataGridViewSystems.Rows[rowNum].Cells[0].Tag = id;
			}
			DataGridViewSystems.ClearSelection();
		}

		private void DataGridViewSystemsSelectionChanged(object sender, EventArgs e)
		{
			// MultiSelect is false, so clearing the first entry of each collection leaves nothing
			// shown as selected.
			if (DataGridViewSystems.SelectedCells.Count > 0)
				DataGridViewSystems.SelectedCells[0].Selected = false;
			if (DataGridViewSystems.SelectedRows.Count > 0)
				DataGridViewSystems.SelectedRows[0].Selected = false;
			if (DataGridViewSystems.SelectedColumns.Count > 0)
				DataGridViewSystems.SelectedColumns[0].Selected = false;
		}

		private void DataGridViewSystemsCellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			try
			{
				// For starters we're only sending the message if the cell clicked
				// was in the Name column
				if (e.RowIndex >= 0 && DataGridViewSystems.Columns[e.ColumnIndex] is DataGridViewLinkColumn)
				{
					// This reads back the id string stored by PopulateSystems.
					var id = Convert.ToInt64(DataGridViewSystems.Rows[e.RowIndex].Cells[0].Tag);

					if (OnEventSelectSystem != null)
						OnEventSelectSystem(null, new SystemIdEventArgs(id));
					else
					{
						Logger.Error("Event handler SystemListControl.OnEventSelectSystem not assigned");
						MessageBox.Show(@"Event handler SystemListControl.OnEventSelectSystem not assigned");
					}
				}
			}
			catch (Exception error)
			{
				Logger.Error(error, "Error handling cell selection");
				// The exception is logged and then rethrown unchanged, so the caller still sees
				// the failure.
				throw;
			}
		}

		private void buttonSystemAdd_Click(object sender, EventArgs e)
		{
			if(OnEventClickAddSystem != null)
				OnEventClickAddSystem(null, null);
			else
			{
				Logger.Error("Event handler SystemListControl.OnEventClickAddSystem not assigned");
				MessageBox.Show(@"Event handler SystemListControl.OnEventClickAddSystem not assigned");
			}
		}

		private void buttonServerSave_Click(object sender, EventArgs e)
		{
			if (OnEventClickSave != null)
				OnEventClickSave(null, null);
			else
			{
				Logger.Error("Event handler SystemListControl.OnEventClickSave not assigned");
				MessageBox.Show(@"Event handler SystemListControl.OnEventClickSave not assigned");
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

		private void InitializeComponent()
		{
			DataGridViewSystems = new DataGridView();
			ColumnSystemName = new DataGridViewLinkColumn();
			ColumnSystemType = new DataGridViewTextBoxColumn();
			ColumnHost = new DataGridViewTextBoxColumn();
			ColumnDescription = new DataGridViewTextBoxColumn();
			buttonSystemAdd = new Button();
			buttonServerSave = new Button();
			((ISupportInitialize)DataGridViewSystems).BeginInit();
			SuspendLayout();
			// 
			// DataGridViewSystems
			// 
			DataGridViewSystems.AllowUserToAddRows = false;
			DataGridViewSystems.AllowUserToDeleteRows = false;
			DataGridViewSystems.AllowUserToResizeColumns = false;
			DataGridViewSystems.AllowUserToResizeRows = false;
			DataGridViewSystems.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
			DataGridViewSystems.Columns.AddRange(new DataGridViewColumn[] { ColumnSystemName, ColumnSystemType, ColumnHost, ColumnDescription });
			DataGridViewSystems.Location = new Point(0, 0);
			DataGridViewSystems.MultiSelect = false;
			DataGridViewSystems.Name = "DataGridViewSystems";
			DataGridViewSystems.ReadOnly = true;
			DataGridViewSystems.RowHeadersWidth = 4;
			DataGridViewSystems.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			DataGridViewSystems.ShowEditingIcon = false;
			DataGridViewSystems.Size = new Size(400, 280);
			DataGridViewSystems.TabIndex = 1;
			// 
			// ColumnSystemName
			// 
			ColumnSystemName.Frozen = true;
			ColumnSystemName.HeaderText = "Infrastructure Name";
			ColumnSystemName.Name = "ColumnSystemName";
			ColumnSystemName.ReadOnly = true;
			ColumnSystemName.SortMode = DataGridViewColumnSortMode.Automatic;
			ColumnSystemName.Width = 125;
			// 
			// ColumnSystemType
			// 
			ColumnSystemType.Frozen = true;
			ColumnSystemType.HeaderText = "Infrastructure Type";
			ColumnSystemType.Name = "ColumnSystemType";
			ColumnSystemType.ReadOnly = true;
			ColumnSystemType.Width = 121;
			// 
			// ColumnHost
			// 
			ColumnHost.Frozen = true;
			ColumnHost.HeaderText = "Host";
			ColumnHost.Name = "ColumnHost";
			ColumnHost.ReadOnly = true;
			ColumnHost.Width = 54;
			// 
			// ColumnDescription
			// 
			ColumnDescription.Frozen = true;
			ColumnDescription.HeaderText = "Description";
			ColumnDescription.Name = "ColumnDescription";
			ColumnDescription.ReadOnly = true;
			ColumnDescription.Width = 85;
			// 
			// buttonSystemAdd
			// 
			buttonSystemAdd.Location = new Point(5, 290);
			buttonSystemAdd.Name = "buttonSystemAdd";
			buttonSystemAdd.Size = new Size(120, 23);
			buttonSystemAdd.TabIndex = 2;
			buttonSystemAdd.Text = "Add Infrastructure";
			buttonSystemAdd.UseVisualStyleBackColor = true;
			buttonSystemAdd.Click += buttonSystemAdd_Click;
			// 
			// buttonServerSave
			// 
			buttonServerSave.Location = new Point(275, 290);
			buttonServerSave.Name = "buttonServerSave";
			buttonServerSave.Size = new Size(120, 23);
			buttonServerSave.TabIndex = 3;
			buttonServerSave.Text = "Save and Exit";
			buttonServerSave.UseVisualStyleBackColor = true;
			buttonServerSave.Click += buttonServerSave_Click;
			// 
			// SystemListControl
			// 
			AutoScaleDimensions = new SizeF(6F, 13F);
			Controls.Add(DataGridViewSystems);
			Controls.Add(buttonServerSave);
			Controls.Add(buttonSystemAdd);
			Name = "SystemListControl";
			Size = new Size(400, 320);
			((ISupportInitialize)DataGridViewSystems).EndInit();
			ResumeLayout(false);
		}

		private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();

		public event EventHandler OnEventSelectSystem;
		public event EventHandler OnEventClickAddSystem;
		public event EventHandler OnEventClickSave;
		private IContainer components;
		public DataGridView DataGridViewSystems;
		private DataGridViewLinkColumn ColumnSystemName;
		private DataGridViewTextBoxColumn ColumnSystemType;
		private DataGridViewTextBoxColumn ColumnHost;
		private DataGridViewTextBoxColumn ColumnDescription;
		private Button buttonSystemAdd;
		private Button buttonServerSave;
	}
}

/*
 * Wraps an Infragistics toolbars manager so that a form or user control gets four toolbar dock
 * areas, a fill panel and a set of factory methods. Each factory creates a tool by key or reuses
 * an existing one, and can place it into a toolbar or popup menu. The constructor adds the dock
 * areas to the container and hooks the parent form's Load and FormClosed events. Once Load has run
 * with cProjekt.bGestartet set, resizing the fill panel re-stretches spring control tools and
 * raises Resize, while dock-area resizes grow or shrink a frmStandardForm container by the change
 * in toolbar thickness. When a toolbar moves between horizontal and vertical docking, its hosted
 * controls swap between a ControlContainerTool and the companion "|PopupControlContainerTool" that
 * CreateCustomControl creates, and ShowRibbon switches between ribbon tabs and ordinary toolbars.
 */
namespace Dorririo.VelreNor.FrameWork.Komponenten
{
	/// <summary>
	/// Uses PanelFill_Designer so the inner group box can be edited as a child on the design
	/// surface.
	/// </summary>
	[System.ComponentModel.Designer(typeof(ctrlToolBar.PanelFill_Designer))]
	public class ctrlToolBar : Infragistics.Win.UltraWinToolbars.UltraToolbarsManager
	{
		#region "Variable(s) & Property(s)"

		/// <summary>
		/// The control that receives the four dock areas and serves as DockWithinContainer; it may
		/// be a Form, a UserControl or any other control.
		/// </summary>
		private System.Windows.Forms.Control _Container = default;

		/// <summary>
		/// Set directly when the container is a Form, or found with FindForm for other controls;
		/// its Load and FormClosed events drive bFormGeladen and disposal.
		/// </summary>
		public System.Windows.Forms.Form ParentForm = null;

		/// <summary>
		/// Read only in Layout_Laden, where it being null together with ParentForm makes that
		/// method look the form up again.
		/// </summary>
		private System.Windows.Forms.Form _LastForm = null;

		/// <summary>
		/// Created with the toolbar; its Resize event is the trigger for re-measuring spring
		/// control tools and raising this class's Resize event.
		/// </summary>
		private Infragistics.Win.Misc.UltraGroupBox _PanelFill = new Infragistics.Win.Misc.UltraGroupBox();

		/// <summary>
		/// Content serialization makes the designer persist the panel's own properties and children
		/// rather than a reference to it.
		/// </summary>
		[System.ComponentModel.DesignerSerializationVisibility(System.ComponentModel.DesignerSerializationVisibility.Content)]
		public Infragistics.Win.Misc.UltraGroupBox PanelFill {
			get {
				return _PanelFill;
			}
		}

		/// <summary>
		/// Bounds of the fill panel in its parent's coordinates, built on each call; this is the
		/// rectangle handed to Resize subscribers.
		/// </summary>
		public System.Drawing.Rectangle ClientRectangle {
			get { return new System.Drawing.Rectangle(this.PanelFill.Left, this.PanelFill.Top, this.PanelFill.Width, this.PanelFill.Height); }
		}

		/// <summary>
		/// Combined thickness of the side dock areas, e.g. a 30-pixel left area and an empty right
		/// area give 30.
		/// </summary>
		public int TBarBreite {
			get { return this._Dock_Area_Left.Size.Width + this._Dock_Area_Right.Size.Width; }
		}

		/// <summary>
		/// Combined thickness of the top and bottom dock areas, e.g. 55 on top plus 22 at the
		/// bottom gives 77.
		/// </summary>
		public int TBarHöhe {
			get { return this._Dock_Area_Top.Size.Height + this._Dock_Area_Bottom.Size.Height; }
		}

		private string _ToolBarName;

		/// <summary>
		/// Holds the pName passed to the constructor.
		/// </summary>
		public string Name {
			get { return _ToolBarName; }
			set { _ToolBarName = value; }
		}

		private int _ToolBarVersion;

		public int Version {
			get { return _ToolBarVersion; }
			set { _ToolBarVersion = value; }
		}

		private bool _LayoutGeladen;

		/// <summary>
		/// für das Controll, dass die Ereignisse nur 1 mal aufgerufen werden
		/// </summary>
		public bool Layout_geladen {
			get { return _LayoutGeladen; }
			set { _LayoutGeladen = value; }
		}

		/// <summary>
		/// Defaults to true; Layout_Laden raises its events only while this is true.
		/// </summary>
		private bool _LoadSaveLayout = true;

		public bool LoadSaveLayout {
			get { return _LoadSaveLayout; }
			set { _LoadSaveLayout = value; }
		}

		private bool _ShowAsRibbon;

		/// <summary>
		/// True shows the application menu and every ribbon tab and hides each toolbar that is not
		/// a main menu bar; false does the reverse. CreateToolBar, CreateMenuBar and AddRibbonTab
		/// read this flag so that items created later match the current mode.
		/// </summary>
		public bool ShowRibbon {
			get { return _ShowAsRibbon; }
			set {
				_ShowAsRibbon = value;
				this.Ribbon.ApplicationMenu.Visible = value;
				foreach (Infragistics.Win.UltraWinToolbars.RibbonTab objTab in this.Ribbon.Tabs) {
					objTab.Visible = value;
				}
				foreach (Infragistics.Win.UltraWinToolbars.UltraToolbar objToolbar in this.Toolbars) {
					// Main menu bars are skipped, so switching modes never changes their
					// visibility.
					if (objToolbar.IsMainMenuBar == false) {
						objToolbar.Visible = !value;
					}
				}
			}
		}

		/// <summary>
		/// Set in ParentForm_Load; until then dock-area resizes only record sizes and fill-panel
		/// resizes are ignored, so layout changes during construction never resize the form.
		/// </summary>
		private bool bFormGeladen;

		/// <summary>
		/// Raised first by both Layout_Laden and StandardLayout.
		/// </summary>
		public event Before_LoadLayoutEventHandler Before_LoadLayout;
		public delegate void Before_LoadLayoutEventHandler();

		/// <summary>
		/// VonVersion is 0 from StandardLayout and 1 from Layout_Laden, which raises it only while
		/// cTastatur.Shift_gedrückt is true.
		/// </summary>
		public event After_LoadLayoutEventHandler After_LoadLayout;
		public delegate void After_LoadLayoutEventHandler(int VonVersion);

		/// <summary>
		/// Children of _Container owned by this manager; their sizes feed TBarBreite, TBarHöhe and
		/// the four resize handlers below.
		/// </summary>
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _Dock_Area_Top = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _Dock_Area_Bottom = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _Dock_Area_Left = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
		private Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea _Dock_Area_Right = new Infragistics.Win.UltraWinToolbars.UltraToolbarsDockArea();
		#endregion
		#region "Initializing & DeInitializing"

		/// <summary>
		/// The getter builds a fresh indexer wrapper over Tools on each access, so callers write
		/// Text["key"] to read or change a tool's text.
		/// </summary>
		public clText Text {
			get { return new clText(this.Tools); }
			set { new clText(this.Tools); }
		}

		/// <summary>
		/// String indexer over the root tool collection, keyed by tool key.
		/// </summary>
		public class clText
		{
			private Infragistics.Win.UltraWinToolbars.RootToolsCollection _Tools;
			public clText(Infragistics.Win.UltraWinToolbars.RootToolsCollection pTools)
			{
				this._Tools = pTools;
			}
			/// <summary>
			/// TextBoxTool yields its Text, LabelTool yields its caption, and any other tool type
			/// yields its ToString result.
			/// </summary>
			public string this[string pName] {
				get {
					if (this._Tools[pName] is Infragistics.Win.UltraWinToolbars.TextBoxTool) {
						return ((Infragistics.Win.UltraWinToolbars.TextBoxTool)this._Tools[pName]).Text;
					} else if (this._Tools[pName] is Infragistics.Win.UltraWinToolbars.LabelTool) {
						return ((Infragistics.Win.UltraWinToolbars.LabelTool)this._Tools[pName]).SharedProps.Caption;
					} else {
						return this._Tools[pName].ToString();
					}
				}
				// Only text boxes and labels are written; for every other tool type the assigned
				// value is ignored.
				set {
					if (this._Tools[pName] is Infragistics.Win.UltraWinToolbars.TextBoxTool) {
						((Infragistics.Win.UltraWinToolbars.TextBoxTool)this._Tools[pName]).Text = value;
					} else if (this._Tools[pName] is Infragistics.Win.UltraWinToolbars.LabelTool) {
						((Infragistics.Win.UltraWinToolbars.LabelTool)this._Tools[pName]).SharedProps.Caption = value;
					}
				}
			}
		}

		/// <summary>
		/// Konstruktor
		/// </summary>
		/// <param name="pContainer">(ID)</param>
		/// <param name="pName">(ID)</param>
		/// <param name="bLock">die Toolbars dürfen nicht verschoben werden</param>
		/// <param name="pLoadSaveLayout">Speichern und Laden des Layouts erlauben</param>
		public ctrlToolBar(System.Windows.Forms.Control pContainer, string pName, bool bLock = false, bool pLoadSaveLayout = true)
		{
			// ParentForm is resolved first because its events are subscribed right after. The dock
			// areas are configured between BeginInit/EndInit and SuspendLayout/ResumeLayout, and
			// the style defaults are applied only after EndInit.
			this.LoadSaveLayout = pLoadSaveLayout;

			// A Form is its own parent form; a UserControl container leaves ParentForm untouched;
			// any other control looks up its form with FindForm.
			if (pContainer is System.Windows.Forms.Form) {
				this.ParentForm = pContainer as System.Windows.Forms.Form;
				this._Container = pContainer;
			} else if (pContainer is System.Windows.Forms.UserControl) {
				this._Container = pContainer;
			} else {
				this._Container = pContainer;
				this.ParentForm = pContainer.FindForm();
			}
			this.Name = pName;
			this.LockToolbars = bLock;

			// Load enables resize handling and FormClosed disposes the manager, both only while
			// cProjekt.bGestartet is true.
			this.ParentForm.Load += this.ParentForm_Load;
			this.ParentForm.FormClosed += this.ParentForm_FormClosed;
			// Routes fill-panel size changes into spring re-measuring and the public Resize event.
			this._PanelFill.Resize += this._PanelFill_Resize;

			((System.ComponentModel.ISupportInitialize)this).BeginInit();

			// Suspending layout lets the four Controls.Add calls run without a layout pass each;
			// ResumeLayout(false) below resumes without forcing an immediate layout.
			this._Container.SuspendLayout();
			// 
			// _Dock_Area_Top
			// 
			this._Dock_Area_Top.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._Dock_Area_Top.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Top;
			// Binding each dock area to this manager lets toolbars with the matching
			// DockedPosition render inside it.
			this._Dock_Area_Top.ToolbarsManager = this;
			this._Dock_Area_Top.Resize += this._Dock_Area_Top_Resize;
			// 
			// _Dock_Area_Bottom
			// 
			this._Dock_Area_Bottom.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._Dock_Area_Bottom.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom;
			this._Dock_Area_Bottom.ToolbarsManager = this;
			this._Dock_Area_Bottom.Resize += this._Dock_Area_Bottom_Resize;
			// 
			// _Dock_Area_Left
			// 
			this._Dock_Area_Left.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._Dock_Area_Left.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Left;
			this._Dock_Area_Left.ToolbarsManager = this;
			this._Dock_Area_Left.Resize += this._Dock_Area_Left_Resize;
			// 
			// _Dock_Area_Right
			// 
			this._Dock_Area_Right.AccessibleRole = System.Windows.Forms.AccessibleRole.Grouping;
			this._Dock_Area_Right.DockedPosition = Infragistics.Win.UltraWinToolbars.DockedPosition.Right;
			this._Dock_Area_Right.ToolbarsManager = this;
			this._Dock_Area_Right.Resize += this._Dock_Area_Right_Resize;
			// 
			// _Container (auf das Form hinzufügen)
			// 
			this._Container.Controls.Add(this._Dock_Area_Left);
			this._Container.Controls.Add(this._Dock_Area_Right);
			this._Container.Controls.Add(this._Dock_Area_Top);
			this._Container.Controls.Add(this._Dock_Area_Bottom);
			this._Container.Controls.SetChildIndex(this._Dock_Area_Left, 0);
			this._Container.Controls.SetChildIndex(this._Dock_Area_Right, 0);
			this._Container.Controls.SetChildIndex(this._Dock_Area_Top, 0);
			this._Container.Controls.SetChildIndex(this._Dock_Area_Bottom, 0);

			// 
			// UltraToolbarsManager1
			// 
			this.DesignerFlags = 1;
			// Tells the manager which container hosts its toolbars and dock areas.
			this.DockWithinContainer = this._Container;

			((System.ComponentModel.ISupportInitialize)this).EndInit();
			this._Container.ResumeLayout(false);

			//Standardeinstellungen

			this.FormDisplayStyle = Infragistics.Win.UltraWinToolbars.FormDisplayStyle.RoundedSizable;
			this.Style = Infragistics.Win.UltraWinToolbars.ToolbarStyle.Office2007;
			this.Office2007UICompatibility = false;

			// The ribbon itself is on, but the quick access toolbar and application menu start
			// hidden; ShowRibbon later decides whether the menu and tabs appear.
			this.Ribbon.Visible = true;
			this.Ribbon.QuickAccessToolbar.Visible = false;
			this.Ribbon.ApplicationMenu.Visible = false;

			this.ShowToolTips = true;
			this.ShowShortcutsInToolTips = true;

			// Customization is off here, and OnBeforeToolbarListDropdown also removes the
			// Customize and Lock Toolbars menu entries.
			this.ToolbarSettings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;

			this.Visible = true;


		}

		/// <summary>
		/// Deklariert den Designer des Controls
		/// </summary>
		public class PanelFill_Designer : System.Windows.Forms.Design.ControlDesigner
		{
			/// <summary>
			/// Enables design mode for the owned PanelFill under the name "PanelFill", so controls
			/// can be dropped onto it in the designer.
			/// </summary>
			public override void Initialize(System.ComponentModel.IComponent component)
			{
				base.Initialize(component);
				ctrlToolBar objBar = (ctrlToolBar)component;
				base.EnableDesignMode(objBar.PanelFill, "PanelFill");
			}
		}

		#endregion

		#region "Control-Event"

		/// <summary>
		/// Static, so one recorded size is shared by every ctrlToolBar instance; a zero width or
		/// height means no earlier size has been recorded yet.
		/// </summary>
		private static System.Drawing.Size _Dock_Area_Left_OldSize = new System.Drawing.Size(0, 0);

		/// <summary>
		/// For a frmStandardForm container, widens or narrows the container by the change in
		/// left-area width so that the space beside the toolbars keeps its size. Example: with a
		/// recorded width of 24 and a new width of 48, the container grows by 24 pixels.
		/// </summary>
		private void _Dock_Area_Left_Resize(object sender, System.EventArgs e)
		{
			if (this._Container is frmStandardForm) {
				// Adjusts only after the form has loaded and a non-zero size was recorded;
				// otherwise the handler just records the size.
				if (this.bFormGeladen && _Dock_Area_Left_OldSize.Height != 0 & _Dock_Area_Left_OldSize.Width != 0) {
					int lbreite = 0;
					lbreite = this._Dock_Area_Left.Size.Width - _Dock_Area_Left_OldSize.Width;
					this._Container.Size = new System.Drawing.Size(this._Container.Width + lbreite, this._Container.Height);
				}
				// Recorded even before load, so the first change after load is measured against
				// the size at that point.
				_Dock_Area_Left_OldSize = this._Dock_Area_Left.Size;
			}
		}

		private static System.Drawing.Size Dock_Area_Right_OldSize = new System.Drawing.Size(0, 0);

		/// <summary>
		/// Same as the left-area handler, applied to the right dock area's width.
		/// </summary>
		private void _Dock_Area_Right_Resize(object sender, System.EventArgs e)
		{
			if (this._Container is frmStandardForm) {
				if (this.bFormGeladen && Dock_Area_Right_OldSize.Height != 0 & Dock_Area_Right_OldSize.Width != 0) {
					int lbreite = 0;
					lbreite = this._Dock_Area_Right.Size.Width - Dock_Area_Right_OldSize.Width;
					this._Container.Size = new System.Drawing.Size(this._Container.Width + lbreite, this._Container.Height);
				}
				Dock_Area_Right_OldSize = this._Dock_Area_Right.Size;
			}
		}

		private static System.Drawing.Size _Dock_Area_Top_OldSize = new System.Drawing.Size(0, 0);

		/// <summary>
		/// Height counterpart of the side handlers. Example: the top area grows from 50 to 75
		/// pixels, so the container grows by 25 pixels in height.
		/// </summary>
		private void _Dock_Area_Top_Resize(object sender, System.EventArgs e)
		{
			if (this._Container is frmStandardForm) {
				if (this.bFormGeladen && _Dock_Area_Top_OldSize.Height != 0 & _Dock_Area_Top_OldSize.Width != 0) {
					int lhöhe = 0;
					lhöhe = this._Dock_Area_Top.Size.Height - _Dock_Area_Top_OldSize.Height;
					this._Container.Size = new System.Drawing.Size(this._Container.Width, this._Container.Height + lhöhe);
				}
				_Dock_Area_Top_OldSize = this._Dock_Area_Top.Size;
			}
		}

		private static System.Drawing.Size _Dock_Area_Bottom_OldSize = new System.Drawing.Size(0, 0);

		/// <summary>
		/// Same as the top handler, applied to the bottom dock area's height.
		/// </summary>
		private void _Dock_Area_Bottom_Resize(object sender, System.EventArgs e)
		{
			if (this._Container is frmStandardForm) {
				if (this.bFormGeladen && _Dock_Area_Bottom_OldSize.Height != 0 & _Dock_Area_Bottom_OldSize.Width != 0) {
					int lhöhe = 0;
					lhöhe = this._Dock_Area_Bottom.Size.Height - _Dock_Area_Bottom_OldSize.Height;
					this._Container.Size = new System.Drawing.Size(this._Container.Width, this._Container.Height + lhöhe);
				}
				_Dock_Area_Bottom_OldSize = this._Dock_Area_Bottom.Size;
			}
		}

		/// <summary>
		/// Carries the fill panel's bounds from ClientRectangle, raised after spring control tools
		/// have been re-measured.
		/// </summary>
		public event ResizeEventHandler Resize;
		public delegate void ResizeEventHandler(System.Drawing.Rectangle üClientRectangle);
		/// <summary>
		/// Called by the panel's Resize event and directly by ParentForm_Load with null arguments;
		/// it does nothing until bFormGeladen is set.
		/// </summary>
		private void _PanelFill_Resize(object sender, System.EventArgs e)
		{
			if (bFormGeladen) {
				UserControls_Resize();
				if (this.Resize != null) {
					Resize(this.ClientRectangle);
				}
			}
		}

		#endregion
		#region "Programm-Event"

		/// <summary>
		/// Resolves the parent form again when none is known. When LoadSaveLayout and
		/// cProjekt.bGestartet are both true, it raises Before_LoadLayout, then raises
		/// After_LoadLayout(1) only while cTastatur.Shift_gedrückt is true.
		/// </summary>
		public void Layout_Laden()
		{
			if (this._LastForm == null && this.ParentForm == null) {
				this.ParentForm = this._Container.FindForm();
			}

			if (LoadSaveLayout && cProjekt.bGestartet) {
				if (this.Before_LoadLayout != null) {
					this.Before_LoadLayout();
				}

				if (cTastatur.Shift_gedrückt) {
					if (this.After_LoadLayout != null) {
						this.After_LoadLayout(1);
					}
				}
			}
		}

		/// <summary>
		/// Marks the form as loaded only once cProjekt.bGestartet is true, then runs the panel
		/// resize path once so spring controls and Resize subscribers get initial sizes.
		/// </summary>
		private void ParentForm_Load(object sender, System.EventArgs e)
		{
			if (cProjekt.bGestartet) {
				bFormGeladen = true;
				this._PanelFill_Resize(null, null);
			}
		}

		/// <summary>
		/// Static map from toolbar key to the last seen docked position as an int, shared by all
		/// instances, so equal toolbar keys in different managers share one entry.
		/// </summary>
		private static System.Collections.Generic.Dictionary<string, int> dicToolBars = new System.Collections.Generic.Dictionary<string, int>();
		/// <summary>
		/// A new key starts at -1 before being compared with the cast DockedPosition, so that key's
		/// first modification takes the swap path below unless the position casts to -1.
		/// </summary>
		protected override void OnToolbarModified(Infragistics.Win.UltraWinToolbars.ToolbarModifiedEventArgs e)
		{
			//Nur bei positionsänderung der Toolbar
			if ((!dicToolBars.ContainsKey(e.Toolbar.Key))) {
				dicToolBars.Add(e.Toolbar.Key, -1);
			}
			// Only an actual change of docked position swaps controls; other modifications pass
			// straight to the base call.
			if (dicToolBars[e.Toolbar.Key] != (int)e.Toolbar.DockedPosition) {
				dicToolBars[e.Toolbar.Key] = (int)e.Toolbar.DockedPosition;

				foreach (Infragistics.Win.UltraWinToolbars.ToolBase objTool in e.Toolbar.Tools) {
					if (objTool is Infragistics.Win.UltraWinToolbars.ControlContainerTool) {
						// On a vertical toolbar the hosted control is moved to the companion popup
						// tool that CreateCustomControl registered under
						// "<key>|PopupControlContainerTool", and the companion is shown.
						if (e.Toolbar.DockedPosition == Infragistics.Win.UltraWinToolbars.DockedPosition.Left | e.Toolbar.DockedPosition == Infragistics.Win.UltraWinToolbars.DockedPosition.Right) {
							System.Windows.Forms.Control CTrl = objTool.Control;
							//wenn vorher Horizonatl nun vertikal dann sind die Controls verlorengegangen
							if (!(CTrl == null)) {
								// The inline tool drops the control before the popup tool takes
								// it, so the control is assigned to only one tool at a time.
								objTool.Control = null;
								this.Tools[objTool.Key + "|PopupControlContainerTool"].Control = CTrl;
								this.Tools[objTool.Key + "|PopupControlContainerTool"].SharedProps.Visible = true;
							}
						} else {
							// Back on a horizontal toolbar, the control returns from the popup
							// companion to the inline tool and the companion is hidden again.
							System.Windows.Forms.Control CTrl = this.Tools[objTool.Key + "|PopupControlContainerTool"].Control;
							if (!(CTrl == null)) {
								this.Tools[objTool.Key + "|PopupControlContainerTool"].Control = null;
								this.Tools[objTool.Key + "|PopupControlContainerTool"].SharedProps.Visible = false;
								objTool.Control = CTrl;
							}
						}
					}
				}
			}

			// The base call runs after the swap, so ToolbarModified subscribers see the controls
			// in their new place.
			base.OnToolbarModified(e);
		}

		/// <summary>
		/// A combo box on a left or right toolbar is shown in a one-item popup menu keyed
		/// "ComboPopUp|" plus this instance's hash code, so each manager reuses its own popup. The
		/// popup's tools are cleared first so that it holds only the clicked combo. Every click
		/// still reaches the base handler and ToolClick subscribers.
		/// </summary>
		protected override void OnToolClick(Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
		{
			if (e.Tool is Infragistics.Win.UltraWinToolbars.ComboBoxTool && e.Tool.OwningToolbar.DockedPosition == Infragistics.Win.UltraWinToolbars.DockedPosition.Left | e.Tool.OwningToolbar.DockedPosition == Infragistics.Win.UltraWinToolbars.DockedPosition.Right) {

				if (!this.Tools.Exists("ComboPopUp|" + this.GetHashCode().ToString())) {
					this.CreatePopup("ComboPopUp|" + this.GetHashCode().ToString(), Infragistics.Win.UltraWinToolbars.PopupStyle.Menu);
				}
				this.PopupMenus[("ComboPopUp|" + this.GetHashCode().ToString())].Tools.Clear();
				this.PopupMenus[("ComboPopUp|" + this.GetHashCode().ToString())].Tools.AddTool((e.Tool.Key));
				this.PopupMenus[("ComboPopUp|" + this.GetHashCode().ToString())].ShowPopup();
			}

			base.OnToolClick(e);
		}

		/// <summary>
		/// Strips the Customize and Lock Toolbars entries from the toolbar list dropdown before it
		/// opens.
		/// </summary>
		protected override void OnBeforeToolbarListDropdown(Infragistics.Win.UltraWinToolbars.BeforeToolbarListDropdownEventArgs e)
		{
			e.ShowCustomizeMenuItem = false;
			e.ShowLockToolbarsMenuItem = false;
			base.OnBeforeToolbarListDropdown(e);
		}

		#endregion


		#region "Layout-Handling.FUNC,SUBS,IF,ETC"

		/// <summary>
		/// Disposes the manager when the parent form closes, but only while cProjekt.bGestartet is
		/// true.
		/// </summary>
		private void ParentForm_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			if (cProjekt.bGestartet) {
				this.Dispose();
			}
		}

		private void Dispose()
		{
			base.Dispose();
		}

		private void Layout_in_Registry_speichern()
		{
			System.IO.MemoryStream objLayout = null;
			objLayout = new System.IO.MemoryStream();
			this.SaveAsBinary(objLayout, true);

			objLayout.Dispose();
			objLayout = null;
		}
		#endregion
		#region "Methoden API"

		/// <summary>
		/// Reuses a toolbar with the same key or adds a new one, and in both cases resets its
		/// settings. DockedRow is set to the current toolbar count, e.g. 3 when three toolbars
		/// exist, and visibility follows ShowRibbon.
		/// </summary>
		public Infragistics.Win.UltraWinToolbars.UltraToolbar CreateToolBar(string pID, Infragistics.Win.UltraWinToolbars.DockedPosition pFlags = Infragistics.Win.UltraWinToolbars.DockedPosition.Top)
		{
			Infragistics.Win.UltraWinToolbars.UltraToolbar objTBar = null;

			if (this.Toolbars.Exists(pID)) {
				objTBar = this.Toolbars[pID];
			} else {
				objTBar = this.Toolbars.AddToolbar(pID);
			}
			objTBar.Settings.AllowHiding = Infragistics.Win.DefaultableBoolean.False;
			objTBar.DockedPosition = pFlags;
			objTBar.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
			objTBar.Settings.FillEntireRow = Infragistics.Win.DefaultableBoolean.True;
			objTBar.DockedRow = this.Toolbars.Count;
			objTBar.Visible = !this.ShowRibbon;

			return objTBar;
		}

		/// <summary>
		/// Adds a toolbar flagged IsMainMenuBar, so later ShowRibbon changes leave its visibility
		/// alone; its initial visibility still follows ShowRibbon.
		/// </summary>
		public Infragistics.Win.UltraWinToolbars.UltraToolbar CreateMenuBar(string pID, Infragistics.Win.UltraWinToolbars.DockedPosition pFlags = Infragistics.Win.UltraWinToolbars.DockedPosition.Top)
		{

			Infragistics.Win.UltraWinToolbars.UltraToolbar objTBar = null;

			objTBar = this.Toolbars.AddToolbar(pID);
			objTBar.DockedPosition = pFlags;
			objTBar.Settings.AllowCustomize = Infragistics.Win.DefaultableBoolean.False;
			objTBar.Settings.FillEntireRow = Infragistics.Win.DefaultableBoolean.True;
			objTBar.DockedRow = this.Toolbars.Count;
			objTBar.IsMainMenuBar = true;
			objTBar.Visible = !this.ShowRibbon;

			return objTBar;

		}

		/// <summary>
		/// Raises Before_LoadLayout and then After_LoadLayout(0) regardless of LoadSaveLayout or
		/// cProjekt.bGestartet.
		/// </summary>
		public void StandardLayout()
		{
			if (this.Before_LoadLayout != null) {
				this.Before_LoadLayout();
			}
			if (After_LoadLayout != null) {
				this.After_LoadLayout(0);
			}
		}

		/// <summary>
		/// Re-measures spring control tools on top and bottom toolbars only; left and right
		/// toolbars are not processed here.
		/// </summary>
		public void UserControls_Resize()
		{
			UserControls_Resize(Infragistics.Win.UltraWinToolbars.DockedPosition.Top);
			this.UserControls_Resize(Infragistics.Win.UltraWinToolbars.DockedPosition.Bottom);
		}

		/// <summary>
		/// For each spring ControlContainerTool, it adds a spring LabelTool named "Dummy"+key
		/// beside it and lets the toolbar resolve that label's width. It then sets the hosted
		/// control's width to that width minus 2 and removes the dummy. Every dummy on a toolbar is
		/// added before any width is read, so the measured widths reflect the space shared among
		/// all springs. Any exception is swallowed, so a resize never throws to the caller.
		/// </summary>
		public void UserControls_Resize(Infragistics.Win.UltraWinToolbars.DockedPosition üDockedPosition)
		{
			try {
				foreach (Infragistics.Win.UltraWinToolbars.UltraToolbar objTBar in this.Toolbars) {
					if (objTBar.DockedPosition == üDockedPosition) {
						foreach (Infragistics.Win.UltraWinToolbars.ToolBase objTool in objTBar.Tools) {
							if (objTool.SharedProps.Spring) {
								if (objTool is Infragistics.Win.UltraWinToolbars.ControlContainerTool) {
									this.Tools.Add(new Infragistics.Win.UltraWinToolbars.LabelTool("Dummy" + objTool.Key));
									objTBar.Tools.AddTool("Dummy" + objTool.Key);
									objTBar.Tools["Dummy" + objTool.Key].SharedProps.Spring = true;
								}
							}
						}
						// This loop also meets the dummies themselves, but they are LabelTools and
						// fail the ControlContainerTool test.
						foreach (Infragistics.Win.UltraWinToolbars.ToolBase objTool in objTBar.Tools) {
							if (objTool.SharedProps.Spring) {
								if (objTool is Infragistics.Win.UltraWinToolbars.ControlContainerTool) {
									// Example: a dummy resolved to 120 pixels gives the hosted
									// control a width of 118.
									objTool.Control.Width = objTBar.Tools["Dummy" + objTool.Key].WidthResolved - 2;
									this.Tools.Remove(this.Tools["Dummy" + objTool.Key]);
								}
							}
						}

					}
				}
			} catch (System.Exception) {
			}
		}

		/// <summary>
		/// pMenu_or_Toolbar is looked up first among root tools, then among toolbars, and the
		/// method returns null if neither has it. An item already present is returned instead of
		/// being added twice, so callers always receive the instance that lives in that parent.
		/// </summary>
		public Infragistics.Win.UltraWinToolbars.ToolBase AddTool(string pID, string pMenu_or_Toolbar)
		{
			Infragistics.Win.UltraWinToolbars.ToolBase objTool =  null;

			if (this.Tools.Exists(pMenu_or_Toolbar)) {
				// A root tool with this key must be a PopupMenuTool; any other tool type makes the
				// cast throw.
				if (((Infragistics.Win.UltraWinToolbars.PopupMenuTool)this.Tools[pMenu_or_Toolbar]).Tools.IndexOf(pID) < 0) {
					objTool = ((Infragistics.Win.UltraWinToolbars.PopupMenuTool)this.Tools[pMenu_or_Toolbar]).Tools.AddTool(pID);

					if (this.Tools[pMenu_or_Toolbar] is Infragistics.Win.UltraWinToolbars.PopupMenuTool && ((Infragistics.Win.UltraWinToolbars.PopupMenuTool)this.Tools[pMenu_or_Toolbar]).DropDownArrowStyle == Infragistics.Win.UltraWinToolbars.DropDownArrowStyle.Segmented) {
						// Only newly added items under a segmented popup get the click handler, so
						// re-adding an existing item does not subscribe it again.
						objTool.ToolClick += this.MyDropDownButtonToolClick;
					}

					return objTool;
				} else {
					return ((Infragistics.Win.UltraWinToolbars.PopupMenuTool)this.Tools[pMenu_or_Toolbar]).Tools[pID];
				}
			} else if (this.Toolbars.Exists(pMenu_or_Toolbar)) {
				if (this.Toolbars[pMenu_or_Toolbar].Tools.IndexOf(pID) < 0) {
					return this.Toolbars[pMenu_or_Toolbar].Tools.AddTool(pID);
				} else {
					return this.Toolbars[pMenu_or_Toolbar].Tools[pID];
				}
			}else{
				return null;
			}
		}

		/// <summary>
		/// Copies the clicked item's small image, tooltip and caption onto the owning segmented
		/// popup and keeps the item in Tag; MyDropDownToolClick later replays a click on that Tag.
		/// </summary>
		private void MyDropDownButtonToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
		{
			((Infragistics.Win.UltraWinToolbars.ToolBase)e.Tool.Owner).SharedProps.AppearancesSmall.Appearance.Image = e.Tool.SharedProps.AppearancesSmall.Appearance.Image;
			((Infragistics.Win.UltraWinToolbars.ToolBase)e.Tool.Owner).Tag = e.Tool;
			((Infragistics.Win.UltraWinToolbars.ToolBase)e.Tool.Owner).SharedProps.ToolTipText = e.Tool.SharedProps.ToolTipText;
			((Infragistics.Win.UltraWinToolbars.ToolBase)e.Tool.Owner).SharedProps.Caption = e.Tool.SharedProps.Caption;
		}

		/// <summary>
		/// Creates a PopupMenuTool under pID or reuses the existing one, then overwrites its
		/// caption, style, tooltip, image and shortcut. An existing key of another tool type makes
		/// the cast throw. Given a parent, it returns the instance placed there by AddTool.
		/// </summary>
		public Infragistics.Win.UltraWinToolbars.ToolBase CreateMenuButton(string pID, string pName, ENUM_Bilder pIcon = ENUM_Bilder.KeinBild, Infragistics.Win.UltraWinToolbars.ToolDisplayStyle pDisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.ImageAndText, string pMenu_or_Toolbar = "", string pToolTip = "", System.Windows.Forms.Shortcut pShortCut = System.Windows.Forms.Shortcut.None, string pCategory = "")
		{
			Infragistics.Win.UltraWinToolbars.PopupMenuTool objTool = null;

			//Button 
			if (this.Tools.IndexOf(pID) < 0) {
				objTool = new Infragistics.Win.UltraWinToolbars.PopupMenuTool(pID);
			} else {
				objTool = (Infragistics.Win.UltraWinToolbars.PopupMenuTool)this.Tools[pID];
			}

			objTool.SharedProps.Caption = pName;
			objTool.SharedProps.DisplayStyle = pDisplayStyle;

			if (!string.IsNullOrEmpty(pToolTip)) {
				objTool.SharedProps.ToolTipText = pToolTip;
			} else {
				// With no tooltip given, the tooltip is derived from the caption: "&&" becomes "&"
				// and single mnemonic ampersands are dropped, so "Save && Exit" gives "Save &
				// Exit" and "&File" gives "File".
				objTool.SharedProps.ToolTipText = objTool.SharedProps.Caption.Replace("&&", "|||");
				objTool.SharedProps.ToolTipText = objTool.SharedProps.ToolTipText.Replace("&", "");
				objTool.SharedProps.ToolTipText = objTool.SharedProps.ToolTipText.Replace("|||", "&");
			}

			if (pIcon != ENUM_Bilder.KeinBild) {
				objTool.SharedProps.AppearancesSmall.Appearance.Image = Ressourcen.Bilder.Icon(pIcon, 16, 16);
			}
			if (pShortCut != System.Windows.Forms.Shortcut.None) {
				objTool.SharedProps.Shortcut = pShortCut;
			}


			objTool.SharedProps.Visible = true;

			// Only a new tool is added to the root collection; calling again with the same pID
			// just updates the existing one.
			if (this.Tools.IndexOf(pID) < 0) {
				this.Tools.Add(objTool);
			}


			if (!string.IsNullOrEmpty(pMenu_or_Toolbar)) {
				return this.AddTool(pID, pMenu_or_Toolbar);
			} else {
				return objTool;
			}
		}

		/// <summary>
		/// Same create-or-reuse pattern as CreateMenuButton for a ButtonTool, except that the
		/// tooltip is set only when pToolTip is non-empty.
		/// </summary>
		public Infragistics.Win.UltraWinToolbars.ToolBase CreateButton(string pID, string pName, ENUM_Bilder pIcon = ENUM_Bilder.KeinBild, Infragistics.Win.UltraWinToolbars.ToolDisplayStyle pDisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.ImageAndText, string pMenu_or_Toolbar = "", string pToolTip = "", System.Windows.Forms.Shortcut pShortCut = System.Windows.Forms.Shortcut.None, string pCategory = "")
		{
			Infragistics.Win.UltraWinToolbars.ButtonTool objTool = null;

			//Button 
			if (this.Tools.IndexOf(pID) < 0) {
				objTool = new Infragistics.Win.UltraWinToolbars.ButtonTool(pID);
			} else {
				objTool = (Infragistics.Win.UltraWinToolbars.ButtonTool)this.Tools[pID];
			}
			objTool.SharedProps.Caption = pName;
			objTool.SharedProps.DisplayStyle = pDisplayStyle;

			if (!string.IsNullOrEmpty(pToolTip)) {
				objTool.SharedProps.ToolTipText = pToolTip;
			}

			if (pIcon != ENUM_Bilder.KeinBild) {
				objTool.SharedProps.AppearancesSmall.Appearance.Image = Ressourcen.Bilder.Icon(pIcon, 16, 16);
			}
			if (pShortCut != System.Windows.Forms.Shortcut.None) {
				objTool.SharedProps.Shortcut = pShortCut;
			}


			objTool.SharedProps.Visible = true;

			if (this.Tools.IndexOf(pID) < 0) {
				this.Tools.Add(objTool);
			}


			if (!string.IsNullOrEmpty(pMenu_or_Toolbar)) {
				return this.AddTool(pID, pMenu_or_Toolbar);
			} else {
				return objTool;
			}
		}
		/// <summary>
		/// Creates or reuses a PopupMenuTool with the given popup style; OnToolClick uses it for
		/// the vertical combo popup.
		/// </summary>
		public Infragistics.Win.UltraWinToolbars.PopupMenuTool CreatePopup(string pID, Infragistics.Win.UltraWinToolbars.PopupStyle pPopupStyle = Infragistics.Win.UltraWinToolbars.PopupStyle.Menu, string pMenu_or_Toolbar = "")
		{
			Infragistics.Win.UltraWinToolbars.PopupMenuTool objTool = null;

			//ContextMenu
			if (this.Tools.IndexOf(pID) < 0) {
				objTool = new Infragistics.Win.UltraWinToolbars.PopupMenuTool(pID);
			} else {
				objTool = (Infragistics.Win.UltraWinToolbars.PopupMenuTool)this.Tools[pID];
			}
			objTool.Settings.PopupStyle = pPopupStyle;

			objTool.SharedProps.Visible = true;
			if (this.Tools.IndexOf(pID) < 0) {
				this.Tools.Add(objTool);
			}

			if (!string.IsNullOrEmpty(pMenu_or_Toolbar)) {
				return (Infragistics.Win.UltraWinToolbars.PopupMenuTool)this.AddTool(pID, pMenu_or_Toolbar);
			} else {
				return objTool;
			}
		}

		/// <summary>
		/// Create-or-reuse for a LabelTool; the tooltip falls back to the plain caption, and the
		/// add check below tests the tool object itself rather than its key.
		/// </summary>
		public Infragistics.Win.UltraWinToolbars.ToolBase CreateLabel(string pID, string pName, ENUM_Bilder pIcon = ENUM_Bilder.KeinBild, Infragistics.Win.UltraWinToolbars.ToolDisplayStyle pDisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.DefaultForToolType, string pMenu_or_Toolbar = "", string pToolTip = "", System.Windows.Forms.Shortcut pShortCut = System.Windows.Forms.Shortcut.None)
		{
			Infragistics.Win.UltraWinToolbars.LabelTool objTool = null;

			//Label 
			if (this.Tools.IndexOf(pID) < 0) {
				objTool = new Infragistics.Win.UltraWinToolbars.LabelTool(pID);
			} else {
				objTool = (Infragistics.Win.UltraWinToolbars.LabelTool)this.Tools[pID];
			}
			objTool.SharedProps.Caption = pName;
			objTool.SharedProps.DisplayStyle = pDisplayStyle;

			if (!string.IsNullOrEmpty(pToolTip)) {
				objTool.SharedProps.ToolTipText = pToolTip;
			} else {
				objTool.SharedProps.ToolTipText = objTool.SharedProps.Caption;
			}
			if (pIcon != ENUM_Bilder.KeinBild) {
				objTool.SharedProps.AppearancesSmall.Appearance.Image = Ressourcen.Bilder.Icon(pIcon, 16, 16);
			}
			if (pShortCut != System.Windows.Forms.Shortcut.None) {
				objTool.SharedProps.Shortcut = pShortCut;
			}

			objTool.SharedProps.Visible = true;

			if (this.Tools.IndexOf(objTool) < 0) {
				this.Tools.Add(objTool);
			}

			if (!string.IsNullOrEmpty(pMenu_or_Toolbar)) {
				return this.AddTool(pID, pMenu_or_Toolbar);
			} else {
				return objTool;
			}
		}
		/// <summary>
		/// Create-or-reuse for a StateButtonTool: pIconUp sets the normal small image and pIconDown
		/// the pressed small image.
		/// </summary>
		public Infragistics.Win.UltraWinToolbars.ToolBase CreateStateButton(string pID, string pName, ENUM_Bilder pIconUp = ENUM_Bilder.KeinBild, ENUM_Bilder pIconDown = ENUM_Bilder.KeinBild, Infragistics.Win.UltraWinToolbars.ToolDisplayStyle pDisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.DefaultForToolType, string pMenu_or_Toolbar = "", string pToolTip = "", System.Windows.Forms.Shortcut pShortCut = System.Windows.Forms.Shortcut.None)
		{
			Infragistics.Win.UltraWinToolbars.StateButtonTool objTool = null;

			//Stateful-Button
			if (this.Tools.IndexOf(pID) < 0) {
				objTool = new Infragistics.Win.UltraWinToolbars.StateButtonTool(pID);
			} else {
				objTool = (Infragistics.Win.UltraWinToolbars.StateButtonTool)this.Tools[pID];
			}
			objTool.SharedProps.Caption = pName;
			objTool.SharedProps.DisplayStyle = pDisplayStyle;

			if (!string.IsNullOrEmpty(pToolTip)) {
				objTool.SharedProps.ToolTipText = pToolTip;
			} else {
				objTool.SharedProps.ToolTipText = objTool.SharedProps.Caption;
			}
			if (pIconUp != ENUM_Bilder.KeinBild) {
				objTool.SharedProps.AppearancesSmall.Appearance.Image = Ressourcen.Bilder.Icon(pIconUp, 16, 16);
			}
			if (pIconDown != ENUM_Bilder.KeinBild) {
				objTool.SharedProps.AppearancesSmall.PressedAppearance.Image = Ressourcen.Bilder.Icon(pIconDown, 16, 16);
			}
			if (pShortCut != System.Windows.Forms.Shortcut.None) {
				objTool.SharedProps.Shortcut = pShortCut;
			}

			objTool.SharedProps.Visible = true;
			if (this.Tools.IndexOf(objTool) < 0) {
				this.Tools.Add(objTool);
			}

			if (!string.IsNullOrEmpty(pMenu_or_Toolbar)) {
				return this.AddTool(pID, pMenu_or_Toolbar);
			} else {
				return objTool;
			}
		}

		/// <summary>
		/// Ergebnis in Tag
		/// </summary>
		public Infragistics.Win.UltraWinToolbars.ToolBase CreateDropDownBox(string pID, string pName, ENUM_Bilder pIcon = ENUM_Bilder.KeinBild, Infragistics.Win.UltraWinToolbars.ToolDisplayStyle pDisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.DefaultForToolType, string pMenu_or_Toolbar = "", string pToolTip = "", System.Windows.Forms.Shortcut pShortCut = System.Windows.Forms.Shortcut.None)
		{
			// Builds on CreateMenuButton and turns the popup into a segmented dropdown, whose
			// chosen item is kept in Tag. When pMenu_or_Toolbar is given, the returned instance is
			// the one inside that parent. The dropdown is registered under pID the first time
			// only.
			Infragistics.Win.UltraWinToolbars.PopupMenuTool objPopup = null;

			objPopup = ((Infragistics.Win.UltraWinToolbars.PopupMenuTool)this.CreateMenuButton(pID, pName, pIcon, pDisplayStyle, pMenu_or_Toolbar, pToolTip, pShortCut));
			objPopup.DropDownArrowStyle = Infragistics.Win.UltraWinToolbars.DropDownArrowStyle.Segmented;

			// A click on the main segment goes to MyDropDownToolClick; item clicks are handled
			// through the handler AddTool attaches to items added later.
			objPopup.ToolClick += this.MyDropDownToolClick;

			if (!this.dropDownDictionary.ContainsKey(pID)) {
				this.dropDownDictionary.Add(pID, objPopup);
			}
			return objPopup;
		}

		/// <summary>
		/// Per-instance map from dropdown id to its popup, filled by CreateDropDownBox and read by
		/// SetDropDownBoxDefault.
		/// </summary>
		private System.Collections.Generic.Dictionary<string, Infragistics.Win.UltraWinToolbars.PopupMenuTool> dropDownDictionary = new System.Collections.Generic.Dictionary<string, Infragistics.Win.UltraWinToolbars.PopupMenuTool>();
		/// <summary>
		/// Before any item has been chosen (Tag is null) it opens the popup; afterwards it replays
		/// a click on the remembered item through OnToolClick, so ToolClick subscribers receive
		/// that item.
		/// </summary>
		private void MyDropDownToolClick(object sender, Infragistics.Win.UltraWinToolbars.ToolClickEventArgs e)
		{
			if ((e.Tool.Tag == null)) {
				((Infragistics.Win.UltraWinToolbars.PopupMenuTool)e.Tool).ShowPopup();
			} else {
				this.OnToolClick(new Infragistics.Win.UltraWinToolbars.ToolClickEventArgs((Infragistics.Win.UltraWinToolbars.ToolBase)e.Tool.Tag, null));
			}
		}

		/// <summary>
		/// Pre-selects an item without clicking it, copying image, tooltip and caption and setting
		/// Tag as MyDropDownButtonToolClick does. The dropdown must come from CreateDropDownBox and
		/// already contain pDefaultItemId.
		/// </summary>
		public void SetDropDownBoxDefault(string pDropDownBoxId, string pDefaultItemId)
		{
			Infragistics.Win.UltraWinToolbars.ToolBase objTool = null;
			objTool = this.dropDownDictionary[pDropDownBoxId].Tools[pDefaultItemId];
			this.dropDownDictionary[((Infragistics.Win.UltraWinToolbars.PopupMenuTool)this.Tools[pDropDownBoxId]).Key].SharedProps.AppearancesSmall.Appearance.Image = objTool.SharedProps.AppearancesSmall.Appearance.Image;
			this.dropDownDictionary[((Infragistics.Win.UltraWinToolbars.PopupMenuTool)this.Tools[pDropDownBoxId]).Key].Tag = objTool;
			this.dropDownDictionary[((Infragistics.Win.UltraWinToolbars.PopupMenuTool)this.Tools[pDropDownBoxId]).Key].SharedProps.ToolTipText = objTool.SharedProps.ToolTipText;
			this.dropDownDictionary[((Infragistics.Win.UltraWinToolbars.PopupMenuTool)this.Tools[pDropDownBoxId]).Key].SharedProps.Caption = objTool.SharedProps.Caption;
		}

		/// <summary>
		/// Create-or-reuse for a ComboBoxTool: editable combos use DropDown, the others
		/// DropDownList. Without an icon it gets the ENUM_Bilder.ComboBox image, which is what
		/// appears when the combo sits on a vertical toolbar.
		/// </summary>
		public Infragistics.Win.UltraWinToolbars.ToolBase CreateComboBox(string pID, string pName, ENUM_Bilder pIcon = ENUM_Bilder.KeinBild, Infragistics.Win.UltraWinToolbars.ToolDisplayStyle pDisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.DefaultForToolType, bool bCboEditable = false, string pMenu_or_Toolbar = "", string pToolTip = "", System.Windows.Forms.Shortcut pShortCut = System.Windows.Forms.Shortcut.None)
		{
			Infragistics.Win.UltraWinToolbars.ComboBoxTool objTool = null;



			//ComboBox 
			if (this.Tools.IndexOf(pID) < 0) {
				objTool = new Infragistics.Win.UltraWinToolbars.ComboBoxTool(pID);
			} else {
				objTool = (Infragistics.Win.UltraWinToolbars.ComboBoxTool)this.Tools[pID];
			}
			objTool.VerticalDisplayStyle = Infragistics.Win.UltraWinToolbars.VerticalDisplayStyle.Default;
			objTool.AutoComplete = true;
			if (bCboEditable) {
				objTool.DropDownStyle = Infragistics.Win.DropDownStyle.DropDown;
			} else {
				objTool.DropDownStyle = Infragistics.Win.DropDownStyle.DropDownList;
			}

			objTool.SharedProps.Caption = pName;
			objTool.SharedProps.DisplayStyle = pDisplayStyle;
			if (!string.IsNullOrEmpty(pToolTip)) {
				objTool.SharedProps.ToolTipText = pToolTip;
			} else {
				objTool.SharedProps.ToolTipText = objTool.SharedProps.Caption;
			}
			if (pIcon != ENUM_Bilder.KeinBild) {
				objTool.SharedProps.AppearancesSmall.Appearance.Image = Ressourcen.Bilder.Icon(pIcon, 16, 16);
			} else {
				objTool.SharedProps.AppearancesSmall.Appearance.Image = Ressourcen.Bilder.Icon(ENUM_Bilder.ComboBox, 16, 16);
			}
			if (pShortCut != System.Windows.Forms.Shortcut.None) {
				objTool.SharedProps.Shortcut = pShortCut;
			}

			objTool.SharedProps.Visible = true;

			if (this.Tools.IndexOf(objTool) < 0) {
				this.Tools.Add(objTool);
			}

			if (!string.IsNullOrEmpty(pMenu_or_Toolbar)) {
				return this.AddTool(pID, pMenu_or_Toolbar);
			} else {
				return objTool;
			}

		}
		#region "Methoden API ComboBox"

		/// <summary>
		/// Removes every item from the combo's value list.
		/// </summary>
		public void ClearComboBox(string pComboBoxID)
		{
			((Infragistics.Win.UltraWinToolbars.ComboBoxTool)this.Tools[pComboBoxID]).ValueList.ValueListItems.Clear();
		}

		/// <summary>
		/// DataValue falls back to the display text, e.g. ("Red") stores "Red" as both text and
		/// value, while ("Red", 3) stores value 3.
		/// </summary>
		public void AddValueToComboBox(string pComboBoxId, string pDisplayText = "", object pDataValue = null, ENUM_Bilder pIcon = ENUM_Bilder.KeinBild)
		{
			Infragistics.Win.ValueListItem objValue = new Infragistics.Win.ValueListItem();


			objValue.DisplayText = pDisplayText;

			if (pDataValue != null) {
				objValue.DataValue = pDataValue;
			} else {
				objValue.DataValue = pDisplayText;
			}
			if (pIcon != ENUM_Bilder.KeinBild) {
				objValue.Appearance.Image = Ressourcen.Bilder.Icon(pIcon, 16, 16);
			}

			((Infragistics.Win.UltraWinToolbars.ComboBoxTool)this.Tools[pComboBoxId]).ValueList.ValueListItems.Add(objValue);
		}
		/// <summary>
		/// Sets the combo's displayed text directly.
		/// </summary>
		public void SetTextToComboBox(string pComboBoxId, string pDisplayText)
		{
			((Infragistics.Win.UltraWinToolbars.ComboBoxTool)this.Tools[pComboBoxId]).Text = pDisplayText;
		}

		/// <summary>
		/// Selects by data value, which matches the DataValue that AddValueToComboBox stored.
		/// </summary>
		public void SetValueToComboBox(string pComboBoxId, object pValue)
		{
			((Infragistics.Win.UltraWinToolbars.ComboBoxTool)this.Tools[pComboBoxId]).Value = pValue;
		}

		/// <summary>
		/// Liefert den Wert, der der angezeigten Textkomponente entspricht zurück
		/// Da ein anderer Displaytext nicht mit diesem Wert korrenspondiert, wird jetzt der Wert geholt
		/// </summary>
		/// <param name="pComboBoxId"></param>
		public object GetSelectedValueFromComboBox(string pComboBoxId)
		{
			return ((Infragistics.Win.UltraWinToolbars.ComboBoxTool)this.Tools[pComboBoxId]).Value;
		}

		/// <summary>
		/// Returns the displayed text, which for an editable combo may match no value-list item.
		/// </summary>
		public string GetSelectedTextFromComboBox(string pComboBoxId)
		{
			return ((Infragistics.Win.UltraWinToolbars.ComboBoxTool)this.Tools[pComboBoxId]).Text;
		}

		/// <summary>
		/// Returns the selected position in the value list.
		/// </summary>
		public int GetSelectedIndexFromComboBox(string pComboBoxId)
		{
			return ((Infragistics.Win.UltraWinToolbars.ComboBoxTool)this.Tools[pComboBoxId]).SelectedIndex;
		}

		public Infragistics.Win.ValueList GetValuelistFromComboBox(string pComboBoxId)
		{
			return ((Infragistics.Win.UltraWinToolbars.ComboBoxTool)this.Tools[pComboBoxId]).ValueList;
		}

		public void SetSelectedIndexFromComboBox(string pComboBoxId, int pIndex)
		{
			((Infragistics.Win.UltraWinToolbars.ComboBoxTool)this.Tools[pComboBoxId]).SelectedIndex = pIndex;
		}

		/// <summary>
		/// Replaces the combo's value list with the caller's list.
		/// </summary>
		public void SetValuelistFromComboBox(string pComboBoxId, Infragistics.Win.ValueList pValueList)
		{
			((Infragistics.Win.UltraWinToolbars.ComboBoxTool)this.Tools[pComboBoxId]).ValueList = pValueList;
		}

		#endregion
		/// <summary>
		/// Unlike the other factories, it always constructs a new TextBoxTool and adds it without
		/// looking up the key first; the tooltip falls back to the caption.
		/// </summary>
		public Infragistics.Win.UltraWinToolbars.ToolBase CreateTextBox(string pID, string pName, ENUM_Bilder pIcon = ENUM_Bilder.KeinBild, Infragistics.Win.UltraWinToolbars.ToolDisplayStyle pDisplayStyle = Infragistics.Win.UltraWinToolbars.ToolDisplayStyle.DefaultForToolType, string pMenu_or_Toolbar = "", string pToolTip = "", System.Windows.Forms.Shortcut pShortCut = System.Windows.Forms.Shortcut.None)
		{
			Infragistics.Win.UltraWinToolbars.TextBoxTool objTool = null;

			//EditBox
			objTool = new Infragistics.Win.UltraWinToolbars.TextBoxTool(pID);

			objTool.SharedProps.Caption = pName;
			objTool.SharedProps.DisplayStyle = pDisplayStyle;

			if (!string.IsNullOrEmpty(pToolTip)) {
				objTool.SharedProps.ToolTipText = pToolTip;
			} else {
				objTool.SharedProps.ToolTipText = objTool.SharedProps.Caption;
			}
			if (pIcon != ENUM_Bilder.KeinBild) {
				objTool.SharedProps.AppearancesSmall.Appearance.Image = Ressourcen.Bilder.Icon(pIcon, 16, 16);
			}
			if (pShortCut != System.Windows.Forms.Shortcut.None) {
				objTool.SharedProps.Shortcut = pShortCut;
			}

			objTool.SharedProps.Visible = true;


			this.Tools.Add(objTool);

			if (!string.IsNullOrEmpty(pMenu_or_Toolbar)) {
				return this.AddTool(pID, pMenu_or_Toolbar);
			} else {
				return objTool;
			}

		}

		/// <summary>
		/// Wraps pControl in a ControlContainerTool hidden on vertical toolbars, then creates a
		/// hidden companion PopupControlContainerTool with the same tooltip, shortcut and image and
		/// adds both to the same parent. OnToolbarModified moves the control between the two tools
		/// when docking changes. The caller gets back its own control, not the tool.
		/// </summary>
		public System.Windows.Forms.Control CreateCustomControl(string pID, string pName, System.Windows.Forms.Control pControl, ENUM_Bilder pIcon = ENUM_Bilder.KeinBild, string pMenu_or_Toolbar = "", string pToolTip = "", System.Windows.Forms.Shortcut pShortCut = System.Windows.Forms.Shortcut.None)
		{
			Infragistics.Win.UltraWinToolbars.ControlContainerTool objTool = null;

			//Control 
			if (this.Tools.IndexOf(pID) < 0) {
				objTool = new Infragistics.Win.UltraWinToolbars.ControlContainerTool(pID);
			} else {
				objTool = (Infragistics.Win.UltraWinToolbars.ControlContainerTool)this.Tools[pID];
			}

			objTool.Control = pControl;

			objTool.VerticalDisplayStyle = Infragistics.Win.UltraWinToolbars.VerticalDisplayStyle.Hide;

			if (!string.IsNullOrEmpty(pToolTip)) {
				objTool.SharedProps.ToolTipText = pToolTip;
			}

			if (pShortCut != System.Windows.Forms.Shortcut.None) {
				objTool.SharedProps.Shortcut = pShortCut;
			}

			if (pIcon != ENUM_Bilder.KeinBild) {
				objTool.SharedProps.AppearancesSmall.Appearance.Image = Ressourcen.Bilder.Icon(pIcon, 16, 16);
			} else {
				objTool.SharedProps.AppearancesSmall.Appearance.Image = Ressourcen.Bilder.Icon(ENUM_Bilder.ComboBox, 16, 16);
			}


			objTool.SharedProps.Visible = true;

			if (this.Tools.IndexOf(pID) < 0) {
				this.Tools.Add(objTool);
			}

			if (!string.IsNullOrEmpty(pMenu_or_Toolbar)) {
				this.AddTool(pID, pMenu_or_Toolbar);
			}

			// The "|PopupControlContainerTool" suffix must match the key that OnToolbarModified
			// builds.
			Infragistics.Win.UltraWinToolbars.PopupControlContainerTool objTool2 = new Infragistics.Win.UltraWinToolbars.PopupControlContainerTool(pID + "|PopupControlContainerTool");

			objTool2.SharedProps.ToolTipText = objTool.SharedProps.ToolTipText;
			objTool2.SharedProps.Shortcut = objTool.SharedProps.Shortcut;
			objTool2.SharedProps.AppearancesSmall.Appearance.Image = objTool.SharedProps.AppearancesSmall.Appearance.Image;
			// The companion stays hidden until a move to a vertical dock shows it.
			objTool2.SharedProps.Visible = false;
			objTool2.DropDownArrowStyle = Infragistics.Win.UltraWinToolbars.DropDownArrowStyle.None;

			if (this.Tools.IndexOf(objTool2.Key) < 0) {
				this.Tools.Add(objTool2);
			}

			if (!string.IsNullOrEmpty(pMenu_or_Toolbar)) {
				this.AddTool(objTool2.Key, pMenu_or_Toolbar);
			}

			return pControl;

		}

		/// <summary>
		/// A new tab's visibility follows the current ShowRibbon value, as the ShowRibbon setter
		/// would set it.
		/// </summary>
		public Infragistics.Win.UltraWinToolbars.RibbonTab AddRibbonTab(string pId, string pName)
		{
			Infragistics.Win.UltraWinToolbars.RibbonTab objTab = new Infragistics.Win.UltraWinToolbars.RibbonTab(pId, pName);
			this.Ribbon.Tabs.Add(objTab);
			this.Ribbon.Tabs[pId].Visible = this.ShowRibbon;
			return objTab;
		}

		/// <summary>
		/// pRibbonId must name a tab already added, e.g. through AddRibbonTab.
		/// </summary>
		public Infragistics.Win.UltraWinToolbars.RibbonGroup AddRibbonGroup(string pId, string pName, string pRibbonId)
		{
			Infragistics.Win.UltraWinToolbars.RibbonGroup objGroup = new Infragistics.Win.UltraWinToolbars.RibbonGroup(pId, pName);

			this.Ribbon.Tabs[pRibbonId].Groups.Add(objGroup);

			return objGroup;
		}

		/// <summary>
		/// pToolId must already exist in the root tool collection, e.g. created by a Create method
		/// with no parent given.
		/// </summary>
		public Infragistics.Win.UltraWinToolbars.ToolBase AddToolToRibbon(string pToolId, string pRibbonId, string pRibbonGroupId)
		{
			return this.Ribbon.Tabs[pRibbonId].Groups[pRibbonGroupId].Tools.AddTool(pToolId);
		}

		#endregion
	}

}

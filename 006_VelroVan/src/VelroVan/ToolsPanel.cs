using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using SSMCommon;
using LorvoRa;
using WxCommunication;
using SSMXProtocol;


namespace VelroVan
{
	using TelreRio = SSMXProtocol.TelreRio; // the static class, not the TelreRio namespace
	/// <summary>
	/// A bordered panel holding a "Tools" caption, a centre toolbox image and four clickable portal
	/// images stacked down the left edge. The loops below walk the first five entries of Images,
	/// which is the number of images this constructor adds.
	/// </summary>
	public class ToolsPanel: TextImagePanel
	{
		/// <summary>
		/// Backing field for ConnectionStatus; only that property's setter assigns it.
		/// </summary>
		CommStatus _connectionStatus;
		/// <summary>
		/// Raised with the item name and index, only for clicked image items whose name contains
		/// "Portal".
		/// </summary>
		public event PanelImageItemEvent PortalClick;
		public ToolsPanel()
		{
			UseRefPt = true;//change point of reference from top left to center.
			Rect = new Rectangle(9,180,106,67);
			BorderWidth = 1;
			BorderColorEnabled = Color.FromArgb(85,85,85);//medium gray
			BorderColorDisabled = Color.FromArgb(79,79,79);
			BackgroundFillEnabled = Color.Black;
			BackgroundFillDisabled = Color.FromArgb(3,3,3);//dark gray
			BackgroundFillMouseDown = Color.FromArgb(234,171,0);
			ImageItemsIgnorePanelMouseDown = true;
			BackgroundImageEnabled = BackgroundImageType.FullColor;
			
			CropBackgroundImage = true;
			ShowBackgroundImage = true;

			//one text item:
			SSMBaseLabel label = new SSMBaseLabel();
			label.Text = SSMMatrixStrings.STR("Tools");
			label.TextFont = new Font("Tahoma",9,FontStyle.Bold);
			label.TextRect = new Rectangle(0,49,106,16);
			label.ShowDots = true;
			label.TextAlign = SSMBaseLabel.Alignment.MidCenter;
			StringPanelItem ti = new StringPanelItem(label,
				Color.White,Color.FromArgb(153,153,153),Color.Black);
			AddString (ti);

			// The toolbox gets six resources (enabled and disabled, each in S, M and L), while the
			// portals below also get three mouse-down images, nine in all.
			ArrayList resources = new ArrayList();
			resources.Add("VelroVan.ToolsJob.Graphics.EnabledToolsS.png");
			resources.Add("VelroVan.ToolsJob.Graphics.EnabledToolsM.png");
			resources.Add("VelroVan.ToolsJob.Graphics.EnabledToolsL.png");
			resources.Add("VelroVan.ToolsJob.Graphics.DisabledToolsS.png");
			resources.Add("VelroVan.ToolsJob.Graphics.DisabledToolsM.png");
			resources.Add("VelroVan.ToolsJob.Graphics.DisabledToolsL.png");

			//this image programmed to be a toolbox in the center.
			ImagePanelItem ti2 = new ImagePanelItem("ToolBox",
				new SSMBaseImage(resources),new Point(27,11));
			AddImage (ti2);
			

			//next 4 images down the left side:

			resources = new ArrayList();
			resources.Add("VelroVan.graphics.EnabledPortalS.png");
			resources.Add("VelroVan.graphics.EnabledPortalM.png");
			resources.Add("VelroVan.graphics.EnabledPortalL.png");
			resources.Add("VelroVan.graphics.DisabledPortalS.png");
			resources.Add("VelroVan.graphics.DisabledPortalM.png");
			resources.Add("VelroVan.graphics.DisabledPortalL.png");
			resources.Add("VelroVan.graphics.MouseDownPortalS.png");
			resources.Add("VelroVan.graphics.MouseDownPortalM.png");
			resources.Add("VelroVan.graphics.MouseDownPortalL.png");

			// Shared x position for the portals; their y values 7, 23, 39 and 55 stack them 16
			// pixels apart.
			int val = 7;
			ImagePanelItem ti3 = new ImagePanelItem("Portal7",
				new SSMBaseImage(resources),new Point(val,7));
			ti3.Clickable = true;
			AddImage (ti3);
			ti3 = new ImagePanelItem("Portal8",
				new SSMBaseImage(resources),new Point(val,23));
			ti3.Clickable = true;
			AddImage (ti3);
			ti3 = new ImagePanelItem("Portal9",
				new SSMBaseImage(resources),new Point(val,39));
			ti3.Clickable = true;
			AddImage (ti3);
			ti3 = new ImagePanelItem("Portal10",
				new SSMBaseImage(resources),new Point(val,55));
			ti3.Clickable = true;
			AddImage (ti3);

			// Every image item click goes through ToolsImageItemClicked, which passes on only
			// portal clicks. Setting ConnectionStatus to Disconnected right after this runs its
			// setter, so the portals start out Disabled.
			PanelImageItemClick += new LorvoRa.TextImagePanel.PanelImageItemEvent(ToolsImageItemClicked);
			//initial value
			ConnectionStatus = CommStatus.Disconnected;

		}
		/// <summary>
		/// The panel's MouseDown state doubles as its disabled look, so the getter returns false
		/// only in that state and true in every other one.
		/// </summary>
		public bool Enabled{
			  get{
				   if (State == PanelState.MouseDown) {
						return false;
				   }
				   return true;

			  }
			  set {
				  // Disabling acts only from MouseUp: the first five images, toolbox included, are
				  // set to MouseDown and then the panel is too. Any other panel state is left as
				  // it is.
				  if (value == false) {
					  if (State == PanelState.MouseUp) {
						  for(int count = 0; count < 5; count++)
						  {
							  if(Images != null && Images.Count > count)
							  {
								  ImagePanelItem ipi = (ImagePanelItem)Images[count];
								  ipi.State = ItemState.MouseDown;
								  Images[count] = ipi;
							  }
						  }
						  State = PanelState.MouseDown;
					  }
				  }
				  else
				  {
					  // Enabling acts only from MouseDown and puts images back to MouseUp without
					  // looking at ConnectionStatus. On a NETWORK communication type, Portal10 is
					  // set to Disabled instead.
					  if (State == PanelState.MouseDown) {
						  for(int count = 0; count < 5; count++)
						  {
							  if(Images != null && Images.Count > count)
							  {
								  ImagePanelItem ipi = (ImagePanelItem)Images[count];
								  ipi.State = ItemState.MouseUp;
								  if(TelreRio.CommunicationType == CommType.NETWORK)
								  {
									  if(ipi.Name == "Portal10")//All-Call
									  {
										ipi.State = ItemState.Disabled;
									  }
								  }
								  Images[count] = ipi;
							  }
						  }
						  State = PanelState.MouseUp;
					  }
				  }
					((Control)this).Enabled = true;//facade is unconditionally enabled.
			  }
		}
		/// <summary>
		/// Setting Connected makes the portals MouseUp, and any other status makes them Disabled.
		/// The toolbox is skipped because its name lacks "Portal". For example, NETWORK plus
		/// Connected gives Portal7 to Portal9 as MouseUp and Portal10 as Disabled.
		/// </summary>
		public CommStatus ConnectionStatus
		{
			get{
				return _connectionStatus;
			}
			set{
				_connectionStatus = value;
				if(_connectionStatus == CommStatus.Connected)
				{
					for(int count = 0; count < 5; count++)
					{
						if(Images != null && Images.Count > count)
						{
							ImagePanelItem ipi = (ImagePanelItem)Images[count];
							if(ipi.Name.Contains("Portal"))
							{
								ipi.State = ItemState.MouseUp;
								if(TelreRio.CommunicationType == CommType.NETWORK && ipi.Name == "Portal10")//All-Call
								{
									ipi.State = ItemState.Disabled;
								}
								Images[count] = ipi;
							}
						}
					}
				}
				else
				{
					for(int count = 0; count < 5; count++)
					{
						if(Images != null && Images.Count > count)
						{
							ImagePanelItem ipi = (ImagePanelItem)Images[count];
							if(ipi.Name.Contains("Portal"))
							{
								ipi.State = ItemState.Disabled;
								Images[count] = ipi;
							}
						}
					}

				}
			}
		}
		/// <summary>
		/// Left empty so the default background erase does not draw on screen; OnPaint paints the
		/// background into the off-screen bitmap instead.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Background and content are both painted into _bitmap, then copied to the screen in
			// one step.
			Graphics g = Graphics.FromImage(_bitmap);
			PaintEventArgs pe = new PaintEventArgs(g, e.ClipRectangle);
			base.OnPaintBackground(pe);
			base.OnPaint(pe);
			//copy back to front:
			e.Graphics.DrawImage (_bitmap, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle, GraphicsUnit.Pixel);
			g.Dispose();
            
		}

		/// <summary>
		/// Filters the panel's item clicks to portal names and checks for subscribers before
		/// raising PortalClick.
		/// </summary>
		void ToolsImageItemClicked (String name,int index)
		{
			if(name.IndexOf ("Portal") >= 0 && PortalClick != null)
			{
				PortalClick(name,index);
			}
		}
	}
}

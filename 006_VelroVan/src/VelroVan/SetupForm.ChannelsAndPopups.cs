/*
 * Lets the setup form edit the sensor's channel setup on working copies and manage the popup
 * dialogs that do that editing. CopyChannelsAndZones fills the 16-slot _channelCfg and _zoneCfg
 * arrays from SSXDriver.CurrentSensor, and it must run before anything here indexes them. The
 * dialogs receive channel entries by ref, and ChannelChangesMade and ChannelChanged compare the
 * arrays back against the sensor. ClosePopups is called before a tracked dialog is opened, so at
 * most one stays open. DrawChannelLeds stores the LED rectangles that ChannelLedClick (press) and
 * ChannelLedClicked (release) hit-test. The rest builds lane and zone geometry and paints the
 * approach label and the beam.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;

using LorvoRa;
using SSMCommon;
using SSMXProtocol;

namespace VelroVan
{
    /// <summary>
    /// Summary description for SetupForm.
    /// </summary>
    public partial class SetupForm : LorvoRa.BaseForm
    {
        /// <summary>
        /// Handles a release over the lane direction buttons. A hit on an armed button moves the
        /// selected lane to the next state in the cycle Primary, Pedestrian, Outbound, Followup,
        /// Bicycle, then back to Primary. It always returns false, and it always disarms both
        /// buttons, even when the release misses them.
        /// </summary>
        private bool ChangeDirectionClicked(FPoint pt)
        {
            if (_direction1Click || _direction2Click)
            {
                // A button counts only if it was armed by the earlier press and the release point
                // is still inside that same button's rectangle.
                if ((_direction1Click && _directionRect1.Contains(pt.Point)) ||
                     (_direction2Click && _directionRect2.Contains(pt.Point)))
                {
                    // Example: a Followup lane becomes Bicycle. Any state outside the five named
                    // ones restarts the cycle at Pedestrian.
                    switch (_editLaneList.SelectedLaneState)
                    {
                        case Lane.LaneState.Bicycle:
                            _editLaneList.SelectedLaneState = Lane.LaneState.Primary;
                            break;
                        case Lane.LaneState.Followup:
                            _editLaneList.SelectedLaneState = Lane.LaneState.Bicycle;
                            break;
                        case Lane.LaneState.Outbound:
                            _editLaneList.SelectedLaneState = Lane.LaneState.Followup;
                            break;
                        case Lane.LaneState.Pedestrian:
                            _editLaneList.SelectedLaneState = Lane.LaneState.Outbound;
                            break;
                        case Lane.LaneState.Primary:
                            _editLaneList.SelectedLaneState = Lane.LaneState.Pedestrian;
                            break;
                        default:
                            _editLaneList.SelectedLaneState = Lane.LaneState.Pedestrian;
                            break;
                    }
                }
                // This runs whenever a button was armed, hit or not, so the lane is repainted
                // after every press on a direction button.
                InvalidateLane(_editLaneList.SelectedLane);
            }
            _direction1Click = false;                                 // Reset buttons to unclicked
            _direction2Click = false;                                 // Reset buttons to unclicked
            return false;
        }

        /// <summary>
        /// Opens the channel dialog for the channel chosen on _channelBtn, or switches an already
        /// open dialog to that channel.
        /// </summary>
        private void ChannelBtnClick(object sender)
        {
            int idx = _channelBtn.StringIndex;

            // Position 0 of the button maps to the last slot (15), and every other position maps
            // one lower. For example, position 1 becomes channel index 0 and position 16 becomes
            // index 15.
            if (idx == 0)
                idx = 15;
            else
                idx--;

            // The channel dialog is passed as the sender, so every other popup closes and an open
            // channel dialog survives to be reused below.
            ClosePopups(_channelDlg);

            if (_channelDlg == null)
            {
                // The dialog receives the working copy by ref, so its edits land in _channelCfg
                // and not on the sensor.
                _channelDlg = new ChannelDlg(ref _channelCfg[idx], _zoneCfg, this);

                // The designer size is scaled by BaseGlobals.Zoom so the dialog matches the form's
                // current zoom.
                _channelDlg.Width = BaseGlobals.Zoom(_channelDlg.Width);
                _channelDlg.Height = BaseGlobals.Zoom(_channelDlg.Height);

                _channelDlg.ShowExtendDelay +=
                    new ChannelDlg.ChannelDlgEvent(ChannelDlgShowExtendDelay);

                _channelDlg.ChannelChanged +=
                    new ChannelDlg.ChannelDlgEvent(ChannelDlgChannelChanged);

                _channelDlg.SelectChannel +=
                    new ChannelDlg.ChannelDlgEvent(ChannelDlgSelectChannel);

                this.CreatePopup(_channelDlg,
                    SSMMatrixStrings.STR("Channel Settings"), false);
                // The Closed handler is attached to the popup created just above, because
                // CreatePopup replaces BaseFormPopup.
                this.BaseFormPopup.Closed +=
                    new EventHandler(BaseFormPopupClosed);
            }
            else
            {
                // This is the reuse path: the open dialog is pointed at the newly chosen slot
                // instead of a second dialog being built.
                _channelDlg.ChangeChannel(ref _channelCfg[idx]);
                this.BaseFormPopup.BringToFront();
            }
        }

        /// <summary>
        /// Determines whether if any changes have been made to the channel configuration and 
        /// can be used to decide whether to prompt for saving those changes.
        /// </summary>
        /// <returns>True if a change has been made since loading the configuration</returns>
        private bool ChannelChangesMade()
        {
            // Check if any configured channels have changed
            for (int i = 0; i < _channelCfg.Length; i++)
            {
                // Only slots the sensor actually has are compared, so working slots past
                // Channels.Count never count as changes. CompareTo is treated as true when the two
                // are equal.
                if (i < SSXDriver.CurrentSensor.Channels.Count &&
                    !_channelCfg[i].CompareTo(SSXDriver.CurrentSensor.Channels[i]))
                {
                    return true;
                }
            }

            // Check if pulse width changed
            if (this._minPulseWidth != SSXDriver.CurrentSensor.Settings.MinChannelWidth)
                return true;

            // The working fields pair with the sensor settings exactly as CopyChannelsAndZones
            // loads them: _minPulseWidth with MinChannelWidth, and _pulsedChanPulseWidth with
            // MinPulseWidth. Keep both places in step.
            if (this._pulsedChanPulseWidth != SSXDriver.CurrentSensor.Settings.MinPulseWidth)
                return true;

            return false;
        }

        /// <summary>
        /// Indicates that the current channel may have changed from last check.
        /// </summary>
        /// <param name="idx">Current Channel index</param>
        private bool ChannelChanged(int idx)
        {
            _undoChannels = null;       // Any manualy channel change effectivly cancels any undo data

            // It reports a change only for an index that is inside both the working array and the
            // sensor's list, and whose entry differs. Any other index returns false.
            if (idx < _channelCfg.Length &&
                idx < SSXDriver.CurrentSensor.Channels.Count &&
                !_channelCfg[idx].CompareTo(SSXDriver.CurrentSensor.Channels[idx]))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Opens the output settings dialog for the given channel when the channel dialog raises
        /// ShowExtendDelay. ClosePopups(null) first closes every tracked popup, the channel dialog
        /// included, and nulls each field. _channelOutputSettingsDlg is therefore null afterwards,
        /// so a new dialog is built on each call.
        /// </summary>
        private void ChannelDlgShowExtendDelay(object sender, int channel)
        {
            ClosePopups(null);
            if (_channelOutputSettingsDlg == null)
            {
                _channelOutputSettingsDlg =
                    new ChannelOutputSettingsDlg(ref _channelCfg[channel]);

                _channelOutputSettingsDlg.Width = BaseGlobals.Zoom(_channelOutputSettingsDlg.Width);
                _channelOutputSettingsDlg.Height = BaseGlobals.Zoom(_channelOutputSettingsDlg.Height);
                
                this._channelOutputSettingsDlg.ChannelsChanged +=
                    new ChannelOutputSettingsDlg.OutputSettingsDlgEvent(OutputSettingsDlgChannelsChanged);

                // The title is built from localized pieces. For channel index 4 it reads "Ch 5
                // Output Settings".
                this.CreatePopup(this._channelOutputSettingsDlg,
                    SSMMatrixStrings.STR("Ch") + " " + (channel + 1).ToString() + " " + SSMMatrixStrings.STR("Output Settings"),
                    true);
                this.BaseFormPopup.BringToFront();
            }
        }

        /// <summary>
        /// Shows a modal output settings window for the channel whose index arrives as a double.
        /// This path is separate from the tracked popups and is not registered with ClosePopups.
        /// </summary>
        private void OutputSettingsDlgEditOutputSettings(object sender, double val)
        {
            // The cast truncates, so a value of 3.0 gives index 3. The title below then reads "Ch4
            // Output Settings", with no space after "Ch".
            int idx = (int)val;
            
            ChannelOutputSettingsDlg outputSettingsDlg =
                new ChannelOutputSettingsDlg(ref this._channelCfg[idx]);

            outputSettingsDlg.Width = BaseGlobals.Zoom(outputSettingsDlg.Width);
            outputSettingsDlg.Height = BaseGlobals.Zoom(outputSettingsDlg.Height);

            outputSettingsDlg.ChannelsChanged +=
                new ChannelOutputSettingsDlg.OutputSettingsDlgEvent(OutputSettingsDlgChanged);

            // The dialog gets its own PopupForm owned by this form instead of the shared
            // BaseFormPopup.
            PopupForm popup = new PopupForm(outputSettingsDlg, this);
            popup.Icon = this.Icon;
            popup.Text = SSMMatrixStrings.STR("Ch") + (idx + 1).ToString() + " " +
                SSMMatrixStrings.STR("Output Settings");
            // ShowDialog blocks until the window closes. The BringToFront calls run only
            // afterwards, and the last one raises the shared popup again.
            popup.ShowDialog();
            popup.BringToFront();
            this.BaseFormPopup.BringToFront();
        }

        /// <summary>
        /// Handles a press on the channel LED bar, which is active only on tab 3. It records which
        /// LED was hit and the press position, and it starts the mouse-down timer. It returns true
        /// when the press landed on an LED.
        /// </summary>
        private bool ChannelLedClick(Point pt)
        {
            bool bClicked = false;
            if (this._currentTab == 3)
            {
                int firstChannel = 0;
                // When the bar shows channels 9–16 (_topBarPosition 1), the search starts at index
                // 8, so the hidden first page cannot be hit.
                if (_topBarPosition == 1)
                    firstChannel = 8;

                // The loop stops at the first rectangle containing the point. On page 0 the search
                // covers the whole array, so indices 0–7 are found before any 8–15 rectangle left
                // at the same screen place by an earlier draw of page 1.
                for (int i = firstChannel; i < _channelRects.Length; i++)
                {
                    // _channelRects hold unscaled layout coordinates from DrawChannelLeds, so they
                    // are scaled the same way before they are compared with the mouse point.
                    Rectangle scaledrect = BaseGlobals.MultiAdjust(_channelRects[i], true, true, true);
                    if (scaledrect.Contains(pt))
                    {
                        this._channelLedClick = i;
                        bClicked = true;

                        // Mouse down timer
                        this._mouseDownX = pt.X;
                        this._mouseDownY = pt.Y;
                        // The tick count is reset and a timer with interval 500 is started.
                        // ChannelLedClicked stops this timer on release.
                        this._timerTicks = 0;
                        this._mouseDownTimer.Interval = 500;
                        this._mouseDownTimer.Enabled = true;
                        break;
                    }
                }
            }
            return bClicked;
        }

        /// <summary>
        /// Completes an LED click on release. It stops the mouse-down timer and redraws rings at
        /// the stored press point. When press and release fall inside the same LED, it either
        /// toggles that channel's selection or, if the channel properties dialog is open, loads
        /// that channel into the dialog.
        /// </summary>
        private void ChannelLedClicked(FPoint pt)
        {
            // The timer is stopped before anything else, so it cannot fire after the release
            // whatever the outcome.
            this._mouseDownTimer.Enabled = false;
            DrawRings(_mouseDownX, _mouseDownY, true);
            if (this._currentTab == 3 && this._channelLedClick != -1)
            {
                Rectangle scaledrect = BaseGlobals.MultiAdjust(_channelRects[_channelLedClick], true, true, true);
                // The release must fall in the same scaled rectangle as the press. Dragging off
                // the LED cancels the click.
                if (scaledrect.Contains(pt.Point))
                {
                    if (this._channelPropsDlg == null)
                    {
                        // Selection is toggled only while the properties dialog is closed. With
                        // the dialog open, the click retargets the dialog instead.
                        this._selectedChannel[_channelLedClick] = !this._selectedChannel[_channelLedClick];
                        Invalidate(scaledrect);
                        // Every zone except cut-out zones is repainted after a toggle, each within
                        // its transformed, scaled bounding box.
                        for (int i = 0; i < this._zoneCfg.Length; i++)
                        {
                            if (this._zoneCfg[i].State != Zone.ZoneState.CutOut)
                            {
                                Polygon zonePoly = new Polygon(this.TransformLocation(this._zoneCfg[i].Polygon));
                                zonePoly = new Polygon(BaseGlobals.MultiAdjust(zonePoly.FPoints, true, true, false));
                                // The rectangle starts at Left and Bottom minus 5 and grows by 10
                                // in each direction, a 5-unit margin on every side. For example,
                                // Left 40, Right 80, Bottom 30 and Top 70 give (35, 25, 50, 50).
                                Invalidate(new Rectangle(
                                    (int)(zonePoly.Left - 5), (int)(zonePoly.Bottom - 5),
                                    (int)(zonePoly.Right - zonePoly.Left + 10),
                                    (int)(zonePoly.Top - zonePoly.Bottom + 10)));
                            }
                        }
                    }
                    else
                    {
                        // Assigning ChangeChannel hands the dialog the working channel object for
                        // the clicked LED.
                        this._channelPropsDlg.ChangeChannel =
                            this._channelCfg[this._channelLedClick];
                    }
                }
            }
        }

        /// <summary>
        /// Ensures that only one popup dialog is visable at one time and reverts
        /// to last popup if sender is null.
        /// </summary>
        /// <param name="sender">The popup dialog requesting a popup close ... or null</param>
        /// <returns>True if a popup was closed</returns>
        private bool ClosePopups(BaseDlgBox sender)
        {
            // Every tracked dialog other than sender is hidden and its field nulled. A null sender
            // matches none of them, so every open dialog closes.
            bool bRet = false;
            // The auto zones dialog's current file name is always kept in _selectedZoneTemplate
            // before that dialog is dropped.
            if (this._autoZonesDlg != null && sender != this._autoZonesDlg)
            {
                _selectedZoneTemplate = this._autoZonesDlg.CurrentFileName;
                this._autoZonesDlg.Hide();
                this._autoZonesDlg = null;
                bRet = true;
            }
            if (this._zoneTemplateDlg != null && sender != this._zoneTemplateDlg)
            {
                // The template dialog's file name is kept only if that dialog reports the file as
                // saved. Otherwise the earlier selection stands.
                if (this._zoneTemplateDlg.FileSaved)
                {
                    _selectedZoneTemplate = this._zoneTemplateDlg.FileName;
                }
                this._zoneTemplateDlg.Hide();
                this._zoneTemplateDlg = null;
                bRet = true;
            }
            if (this._channelPropsDlg != null && sender != this._channelPropsDlg)
            {
                this._channelPropsDlg.Hide();
                this._channelPropsDlg = null;
                bRet = true;
            }
            if (this._thresholdOptionsDlg != null && sender != this._thresholdOptionsDlg)
            {
                this._thresholdOptionsDlg.Hide();
                this._thresholdOptionsDlg = null;
                bRet = true;
            }
            if (this._thresholdAdjustDlg != null && sender != this._thresholdAdjustDlg)
            {
                this._thresholdAdjustDlg.Hide();
                this._thresholdAdjustDlg = null;
                bRet = true;
            }
            if (this._laneOptionsDlg != null && sender != this._laneOptionsDlg)
            {
                this._laneOptionsDlg.Hide();
                this._laneOptionsDlg = null;
                bRet = true;
            }
            if (this._nodeOptionsDlg != null && sender != this._nodeOptionsDlg)
            {
                this._nodeOptionsDlg.Hide();
                this._nodeOptionsDlg = null;
                bRet = true;
            }
            if (this._channelMapDlg != null && sender != this._channelMapDlg)
            {
                this._channelMapDlg.Hide();
                this._channelMapDlg = null;
                bRet = true;
            }
            if (this._verifyChannelsDlg != null && sender != this._verifyChannelsDlg)
            {
                this._verifyChannelsDlg.Hide();
                this._verifyChannelsDlg = null;
                bRet = true;
            }
            if (this._outputSettingsDlg != null && sender != this._outputSettingsDlg)
            {
                this._outputSettingsDlg.Hide();
                this._outputSettingsDlg = null;
                bRet = true;
            }
            if (this._helpDlg != null && sender != this._helpDlg)
            {
                this._helpDlg.Hide();
                this._helpDlg = null;
                bRet = true;
            }
            if (this._channelOutputSettingsDlg != null && sender != this._channelOutputSettingsDlg)
            {
                this._channelOutputSettingsDlg.Hide();
                this._channelOutputSettingsDlg = null;
                bRet = true;
            }
            if (this._channelDlg != null && sender != this._channelDlg)
            {
                this._channelDlg.Hide();
                this._channelDlg = null;
                bRet = true;
            }
            if (this._phaseMapDlg != null && sender != this._phaseMapDlg)
            {
                this._phaseMapDlg.Hide();
                this._phaseMapDlg = null;
                bRet = true;
            }
            // Closing the zone dialog also calls AdjustForActiveZones, which is the only dialog
            // here with extra work on close.
            if (this._zoneDlg != null && sender != this._zoneDlg)
            {
                this._zoneDlg.Hide();
                this._zoneDlg = null;
                bRet = true;
                this.AdjustForActiveZones();
            }
            if (this._toolbarDlg != null && sender != this._toolbarDlg)
            {
                this._toolbarDlg.Hide();
                this._toolbarDlg = null;
                bRet = true;
            }
            // The shared popup window is closed and the form repainted only if at least one dialog
            // was actually closed. A call that closes nothing leaves both untouched and returns
            // false.
            if (bRet)
            {
                _drawClickMark = false;

                // Refresh repaints at once, so the click mark cleared just above disappears before
                // control returns.
                this.BaseFormPopup.Close();
                this.Refresh();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// A result from any dialog that uses this handler closes every tracked popup.
        /// </summary>
        private void DlgBoxEventNotice(object sender,
            BaseDlgBox.DlgBoxResult result)
        {
            this.ClosePopups(null);
        }

        private void AutoZoneDlgEventNotice(object sender,
            BaseDlgBox.DlgBoxResult result)
        {
            // The result is stored before ClosePopups runs, so it is already set when the auto
            // zones dialog is hidden and its file name is read.
            _lastDlgResult = result;
            this.ClosePopups(null);
        }

        /// <summary>
        /// Builds the working copies that all other methods here edit and compare. Both arrays
        /// always have 16 slots. Each slot is a Copy() of the sensor's entry where one exists.
        /// Slots beyond the sensor's count, or whose sensor entry is null, stay null.
        /// </summary>
        private void CopyChannelsAndZones()
        {
            // Copy a working set of channels
            _channelCfg = new Channel[16];
            // For example, with 8 sensor channels, slots 0–7 hold copies and slots 8–15 remain
            // null.
            for (int i = 0; i < _channelCfg.Length; i++)
            {
                if (i < SSXDriver.CurrentSensor.Channels.Count &&
                    SSXDriver.CurrentSensor.Channels[i] != null)
                {
                    _channelCfg[i] = SSXDriver.CurrentSensor.Channels[i].Copy();
                }
            }

            // Copy a working set of zones
            _zoneCfg = new Zone[16];
            for (int i = 0; i < _zoneCfg.Length; i++)
            {
                if (i < SSXDriver.CurrentSensor.Zones.Count &&
                    SSXDriver.CurrentSensor.Zones[i] != null)
                {
                    _zoneCfg[i] = SSXDriver.CurrentSensor.Zones[i].Copy();
                }
            }

            // Copy the minimum pulse width
            this._minPulseWidth = SSXDriver.CurrentSensor.Settings.MinChannelWidth;
            // These two values are the baseline that ChannelChangesMade compares against the
            // sensor settings.
            this._pulsedChanPulseWidth = SSXDriver.CurrentSensor.Settings.MinPulseWidth;
        }

        /// <summary>
        /// Fills newlane with two 12-wide nodes where a line crosses the perimeter, with state
        /// Primary and both phases set to -1. A laneIdx of -1 uses a horizontal line through pt.
        /// Any other index uses a line through pt parallel to that existing lane. When
        /// FindPerimeterIntersections finds nothing, newlane is left as it was.
        /// </summary>
        private void CreateNewLane(FPoint pt, int laneIdx, ref Lane newlane)
        {
            if (laneIdx == -1)
            {
                // Find all perimeter intersections
                FPoint pt1 = new FPoint(-1, -1);
                FPoint pt2 = new FPoint(-1, -1);
                // The horizontal probe runs from x = 150 to x = 0 at the click's Y.
                Line line = new Line(new FPoint(150, pt.Y), new FPoint(0, pt.Y));
                if (this.FindPerimeterIntersections(line, ref pt1, ref pt2, true))
                {
                    Node[] nodes = new Node[2];
                    nodes[0] = new Node();
                    nodes[0].Width = 12;
                    nodes[1] = new Node();
                    nodes[1].Width = 12;
                    // Node order depends on which endpoint lies on an x = 0 or y = 0 edge. The
                    // if/else chain below runs after this test and overrides it when pt1 is on
                    // such an edge.
                    if (pt2.Y == 0)
                    {
                        nodes[0].Location = new FPoint(pt1.X, pt1.Y);
                        nodes[1].Location = new FPoint(pt2.X, pt2.Y);
                    }
                    // Example: pt1 = (0, 40) and pt2 = (120, 40) gives node 0 at (120, 40) and
                    // node 1 at (0, 40), so the zero-edge point becomes the second node.
                    if (pt1.X == 0)
                    {
                        nodes[0].Location = new FPoint(pt2.X, pt2.Y);
                        nodes[1].Location = new FPoint(pt1.X, pt1.Y);
                    }
                    else if (pt1.Y == 0)
                    {
                        nodes[0].Location = new FPoint(pt2.X, pt2.Y);
                        nodes[1].Location = new FPoint(pt1.X, pt1.Y);
                    }
                    else if (pt2.X == 0)
                    {
                        nodes[0].Location = new FPoint(pt1.X, pt1.Y);
                        nodes[1].Location = new FPoint(pt2.X, pt2.Y);
                    }
                    // New lanes start in Primary state, and -1 in both phase fields marks them as
                    // not yet assigned a phase.
                    newlane.Nodes = nodes;
                    newlane.State = Lane.LaneState.Primary;
                    newlane.PermissivePhase = -1;
                    newlane.ProtectedPhase = -1;
                }
            }
            else
            {
                // The parallel case reads the slope from the existing lane's first two nodes.
                SSMXProtocol.Node[] ndCfg = this._editLaneList.Lanes[laneIdx].Nodes;
                Line icptLine = new Line(ndCfg[0].Location, ndCfg[1].Location);
                double topIcptX, topIcptY, botIcptX, botIcptY;
                topIcptX = pt.X;
                topIcptY = pt.Y;
                botIcptX = pt.X;
                botIcptY = pt.Y;
                // With a slope between -1 and 1, X is stepped from 150 to -10 and Y is computed.
                // Otherwise Y is stepped over the same range and X is computed.
                if (icptLine.Slope > -1 && icptLine.Slope < 1)
                {
                    // x dominant
                    topIcptX = 150;
                    // Example: slope 0.5 and pt = (50, 20) give a top end of (150, 70) and a
                    // bottom end of (-10, -10).
                    topIcptY = icptLine.Slope * (topIcptX - pt.X) + pt.Y;
                    botIcptX = -10;
                    botIcptY = icptLine.Slope * (botIcptX - pt.X) + pt.Y;
                }
                else
                {
                    // y dominant
                    topIcptY = 150;
                    // Example: slope 2 and pt = (50, 20) give a top end of (115, 150) and a bottom
                    // end of (-15, -10).
                    topIcptX = (topIcptY - pt.Y) / icptLine.Slope + pt.X;
                    botIcptY = -10;
                    botIcptX = (botIcptY - pt.Y) / icptLine.Slope + pt.X;
                }
                // The extended segment replaces the lane line, so the perimeter search below uses
                // a line through pt and not the old lane.
                icptLine = new Line(new FPoint(topIcptX, topIcptY), new FPoint(botIcptX, botIcptY));
                // Find all perimeter intersections
                FPoint pt1 = new FPoint(-1, -1);
                FPoint pt2 = new FPoint(-1, -1);
                // Here the nodes keep the order that FindPerimeterIntersections returns, with no
                // reordering by edge.
                if (this.FindPerimeterIntersections(icptLine, ref pt1, ref pt2, true))
                {
                    Node[] nodes = new Node[2];
                    nodes[0] = new Node();
                    nodes[0].Location = pt1;
                    nodes[0].Width = 12;
                    nodes[1] = new Node();
                    nodes[1].Location = pt2;
                    nodes[1].Width = 12;
                    newlane.Nodes = nodes;
                    newlane.State = Lane.LaneState.Primary;
                    newlane.PermissivePhase = -1;
                    newlane.ProtectedPhase = -1;
                }
            }
        }

        /// <summary>
        /// Turns a rectangle into a four-point zone polygon.
        /// </summary>
        private Polygon CreateZonePolygon(Rectangle rect)
        {
            // Corners run (X,Y), (X,Y+H), (X+W,Y+H), (X+W,Y). For example, (10,20,30,40) gives
            // (10,20), (10,60), (40,60), (40,20).
            return new Polygon(new FPoint[]
			{
				new FPoint(rect.X, rect.Y),
				new FPoint(rect.X, rect.Y + rect.Height),
				new FPoint(rect.X + rect.Width, rect.Y + rect.Height),
				new FPoint(rect.X + rect.Width, rect.Y)
			});
        }

        /// <summary>
        /// Paints the approach name either inside a fixed 54 by 12 box or, when it is truncated and
        /// _showApproach is set, at full length beside it. The box placement follows
        /// SensorLocation. The rectangle used is stored in _approachRect or _fullApproachRect.
        /// </summary>
        private void DrawApproachText(Graphics g)
        {
            // Trailing or leading NUL and space characters are trimmed first, so a padded
            // fixed-width name compares and measures correctly.
            string str = SSXDriver.CurrentSensor.Settings.Approach.Trim(new char[] { '\0', ' ' });
            // An empty name or the literal "Unknown" shows a localized placeholder instead.
            if (str == "" || str == "Unknown")
            {
                str = SSMMatrixStrings.STR("Unnamed Approach");
            }

            // The layout constants are in unscaled form coordinates. Each draw call below passes
            // true, as do the other drawing calls that use these coordinates.
            Font f = new Font("Tahoma", 7f, FontStyle.Regular);
            string strDrawString = "";
            const int APPROACH_WIDTH = 54;
            const int LEFT_EDGE = 24;
            const int INSIDE_LEFT_EDGE = 160;
            const int RIGHT_EDGE = 210;
            const int TOP = 62;
            const int BOTTOM = 224;
            // A name that fits within APPROACH_WIDTH is drawn whole. A longer one is cut to a
            // prefix.
            SizeF szf = g.MeasureString(str, f);
            if (szf.Width > APPROACH_WIDTH)
            {
                // Determine how much we can draw
                for (var i = 0; i < str.Length; i++)
                {
                    // Each candidate prefix is measured with "...>>" appended. A character is kept
                    // only while that suffix still fits in 54 units.
                    SizeF newLength = g.MeasureString(strDrawString + str[i] + "...>>", f);
                    if (newLength.Width <= APPROACH_WIDTH)
                    {
                        strDrawString += str[i];
                    }
                    else if (!_showApproach)
                    {
                        // At the first character that does not fit, "..." is appended and the loop
                        // stops. Both remaining branches do the same.
                        strDrawString += "...";
                        break;
                    }
                    else
                    {
                        strDrawString += "...";
                        break;
                    }
                }
            }
            else
            {
                strDrawString = str;
            }

            Color borderColor = SSMColors._InnerBevelMedium;
            // Draw outside
            if (_showApproach && strDrawString.EndsWith("..."))
            {
                // The full-length label is measured again from the untrimmed name and
                // right-aligned at RIGHT_EDGE on the top row by default.
                var szf2 = g.MeasureString(str, f);
                // Example: a text width of 120 gives x = 210 - 120 + 1 = 91.
                var x = (int)(RIGHT_EDGE - szf2.Width) + 1;
                var y = TOP;

                // Location 1 moves the label to the bottom row. Location 2 moves it to the
                // bottom-left, and location 3 to the top-left.
                if (SensorLocation == 1)
                    y = BOTTOM;
                else if (SensorLocation == 2)
                {
                    x = LEFT_EDGE;
                    y = BOTTOM;
                }
                else if (SensorLocation == 3)
                    x = LEFT_EDGE;

                // A name wider than the right edge would start at a negative x, so x is clamped to
                // 0.
                if (x < 0)
                    x = 0;

                // The box is 4 units wider than the text, and the text is drawn 2 units in from
                // its left side.
                _fullApproachRect = new Rectangle(x, y, (int)szf2.Width + 4, 12);
                BaseGlobals.FillRectangle(g, MatrixColors._ApproachTextBackground, this._fullApproachRect, true);
                BaseGlobals.DrawRectangle(g, borderColor, this._fullApproachRect, true);
                BaseGlobals.DrawString(g, str, f, Color.White, x + 2, y, true);
            }
            else
            {

                // Draw Inside
                _approachRect = new Rectangle(INSIDE_LEFT_EDGE, TOP, APPROACH_WIDTH, 12);
                // The inside box follows the same corner rule as the outside label: 1 for
                // bottom-right, 2 for bottom-left, 3 for top-left, and any other value for
                // top-right.
                if (SensorLocation == 1)
                    _approachRect = new Rectangle(INSIDE_LEFT_EDGE, BOTTOM, APPROACH_WIDTH, 12);
                else if (SensorLocation == 2)
                    _approachRect = new Rectangle(LEFT_EDGE, BOTTOM, APPROACH_WIDTH, 12);
                else if (SensorLocation == 3)
                    _approachRect = new Rectangle(LEFT_EDGE, TOP, APPROACH_WIDTH, 12);
                BaseGlobals.FillRectangle(g, MatrixColors._ApproachTextBackground, _approachRect, true);
                BaseGlobals.DrawRectangle(g, borderColor, _approachRect, true);

                SizeF width = g.MeasureString(strDrawString, f);
                int padding = 0;
                if (strDrawString.EndsWith("..."))
                {
                    padding = 5;
                }
                // The text is centred on X+26, about half of the 54 box. Truncated text shifts 5
                // further left. Example: a truncated width of 30 in the default box gives x = 160
                // + 26 - 15 - 5 = 166.
                BaseGlobals.DrawString(g, strDrawString, f, Color.White,
                    _approachRect.X + 26 - (int)(width.Width / 2) - padding,
                    _approachRect.Y, true);

                if (strDrawString.EndsWith("..."))
                {
                    // The expand icon follows only truncated text, placed 4 units right of the
                    // text width's offset. Width 30 puts it at x = 194.
                    BaseGlobals.DrawIcon(g, _expandApproachIcon,
                        _approachRect.X + 4 + (int)width.Width, _approachRect.Y + 2, true);
                }
            }
        }

        /// <summary>
        /// Fills the beam polygon in a colour that reflects the active overlay, after transforming
        /// its points for display.
        /// </summary>
        private void DrawBeam(Graphics g)
        {
            var beamColor = MatrixColors._BeamNoOyerlay;
            // On tab 1 the threshold overlay wins, then the saved overlay, then the auto overlay.
            // On tab 3 only the threshold overlay changes the colour, and other tabs always use
            // the default.
            if (this._currentTab == 1)
            {
                if (this._overlayThreshold)
                    beamColor = Color.White;
                else if (this._overlaySavedCfg)
                    beamColor = MatrixColors._BeamSavedOverlay;
                else if (this._overlayAutoCfg)
                    beamColor = MatrixColors._BeamAutoOverlay;
            }
            else if (this._currentTab == 3 && this._overlayThreshold)
                beamColor = Color.White;

            // TransformLocation receives a copied array, so the stored _beamPoly array itself is
            // not passed in.
            FPoint[] pts = new FPoint[this._beamPoly.FPoints.Length];
            this._beamPoly.FPoints.CopyTo(pts, 0);
            pts = this.TransformLocation(pts);
            BaseGlobals.FillPolygon(g, beamColor, pts, false);
        }

        /// <summary>
        /// Draws the channel LED bar on tab 3 and records each LED's rectangle in _channelRects for
        /// the click handlers. One page of eight channels is shown at a time, chosen by
        /// _topBarPosition. Each LED shows its number, a type code and an on/off icon.
        /// </summary>
        private void DrawChannelLeds(Graphics g)
        {
            if (CurrentTab == 3)
            {
                var selectedChannelColor = Color.Lime;
                var ledOnColor = MatrixColors._LedOn;
                var channelNumTextColor = Color.Black;
                var channelNumFont = new Font("Tahoma", 8f, FontStyle.Bold);
                var channelCfgFont = new Font("Tahoma", 6f, FontStyle.Bold);
                int startX = 23;

                // SensorLocation 0 and 3 start the bar at NON_COUNTING_ZONE_WIDTH, 1 at 23 and 2
                // at 17. Any other value keeps the initial 23.
                switch (SensorLocation)
                {
                    case 0:
                        startX = NON_COUNTING_ZONE_WIDTH;
                        break;
                    case 1:
                        startX = 23;
                        break;
                    case 2:
                        startX = 17;
                        break;
                    case 3:
                        startX = NON_COUNTING_ZONE_WIDTH;
                        break;
                }
                // The bar is 194 wide and 38 high. An inner outline inset by 1 is drawn inside the
                // grey border.
                _topBarRect = new Rectangle(startX, 21, 194, 38);

                BaseGlobals.FillRectangle(g, Color.White, this._topBarRect, true);
                BaseGlobals.DrawRectangle(g, Color.Gray, this._topBarRect, true);
                BaseGlobals.DrawRectangle(g, MatrixColors._DefaultControls,
                    this._topBarRect.X + 1, this._topBarRect.Y + 1,
                    this._topBarRect.Width - 2, this._topBarRect.Height - 2, true);

                // The shift buttons are controls, so their unscaled x is offset by ReferencePt.X
                // and scaled with MultiAdjust. They sit 13 units left of the bar and just past its
                // right edge.
                this._shiftTopBarBtn1.Left = BaseGlobals.MultiAdjust(
                    startX - 13 + BaseGlobals.ReferencePt.X, true, true);
                this._shiftTopBarBtn2.Left = BaseGlobals.MultiAdjust(
                    startX + (_topBarRect.Width + 1) + BaseGlobals.ReferencePt.X, true, true);
                // Page 0 draws indices 0–7. Any other position draws from index 8 to the end of
                // _selectedChannel.
                if (this._topBarPosition == 0)
                {
                    // Draw channels 1-8
                    for (int i = 0; i < this._selectedChannel.Length && i < 8; i++)
                    {
                        // LEDs are 24 wide on a 23 pitch, so neighbours overlap by one unit.
                        // Example: slot 3 starts at startX + 74.
                        this._channelRects[i] = new Rectangle(startX + 5 + (i * 23), 22, 24, 37);
                        if (this._selectedChannel[i])
                        {
                            BaseGlobals.FillRectangle(g, selectedChannelColor,
                                this._channelRects[i], true);
                            BaseGlobals.DrawRectangle(g, ledOnColor, this._channelRects[i], true);
                        }
                        // The channel number is drawn one-based at a fixed offset in each slot.
                        BaseGlobals.DrawString(g, (i + 1) + "", channelNumFont,
                            channelNumTextColor, startX + 11 + (i * 23), 21, true);
                        // The type code is N for normal, C for combinational and P for pulsed,
                        // counting each detect-input variant alike. Other states show nothing.
                        string typeStr;
                        switch (_channelCfg[i].State)
                        {
                            case Channel.ChannelState.normal:
                            case Channel.ChannelState.normalDetectInput:
                                typeStr = SSMMatrixStrings.STR("N");
                                break;
                            case Channel.ChannelState.combinational:
                            case Channel.ChannelState.combinationalDetectInput:
                                typeStr = SSMMatrixStrings.STR("C");
                                break;
                            case Channel.ChannelState.pulsed:
                            case Channel.ChannelState.pulsedDetectInput:
                                typeStr = SSMMatrixStrings.STR("P");
                                break;
                            default:
                                typeStr = "";
                                break;
                        }
                        int xoffset = 0;
                        // An inverted channel gets ",I" appended, and the longer text moves 3
                        // units left.
                        if (_channelCfg[i].Inverted)
                        {
                            typeStr += SSMMatrixStrings.STR(",I");
                            xoffset = -3;
                        }
                        BaseGlobals.DrawString(g, typeStr, channelCfgFont,
                            channelNumTextColor, startX + 12 + (i * 23) + xoffset, 31, true);
                        // A channel with no entry in _channelStateOn is drawn with the off icon.
                        if (i < this._channelStateOn.Length &&
                            this._channelStateOn[i] == true)
                        {
                            BaseGlobals.DrawIcon(g, this._channelOnIcon, startX + 8 + (i * 23), 40, true);
                        }
                        else
                        {
                            BaseGlobals.DrawIcon(g, this._channelOffIcon, startX + 8 + (i * 23), 40, true);
                        }
                    }
                }
                else
                {
                    // Draw channels 9-16
                    for (int i = 8; i < this._selectedChannel.Length; i++)
                    {
                        // Page 1 maps channel i to slot i - 8. For example, channel index 10 sits
                        // in slot 2 at startX + 51.
                        this._channelRects[i] = new Rectangle(startX + 5 + ((i - 8) * 23), 22, 24, 37);
                        if (this._selectedChannel[i])
                        {
                            BaseGlobals.FillRectangle(g, selectedChannelColor,
                                this._channelRects[i], true);
                            BaseGlobals.DrawRectangle(g, ledOnColor, this._channelRects[i], true);
                        }
                        int xoffsetIndex = 0;
                        // Two-digit numbers (10 and up) shift 4 units left so they stay centred in
                        // the LED.
                        if (i + 1 >= 10)
                            xoffsetIndex = -4;
                        BaseGlobals.DrawString(g, (i + 1) + "", channelNumFont,
                            channelNumTextColor, startX + 11 + ((i - 8) * 23) + xoffsetIndex, 21, true);
                        string typeStr;
                        switch (_channelCfg[i].State)
                        {
                            case Channel.ChannelState.normal:
                            case Channel.ChannelState.normalDetectInput:
                                typeStr = SSMMatrixStrings.STR("N");
                                break;
                            case Channel.ChannelState.combinational:
                            case Channel.ChannelState.combinationalDetectInput:
                                typeStr = SSMMatrixStrings.STR("C");
                                break;
                            case Channel.ChannelState.pulsed:
                            case Channel.ChannelState.pulsedDetectInput:
                                typeStr = SSMMatrixStrings.STR("P");
                                break;
                            default:
                                typeStr = "";
                                break;
                        }
                        int xoffset = 0;
                        if (_channelCfg[i].Inverted)
                        {
                            typeStr += ",I";
                            xoffset = -3;
                        }
                        BaseGlobals.DrawString(g, typeStr, channelCfgFont,
                            channelNumTextColor, startX + 12 + ((i - 8) * 23) + xoffset, 31, true);
                        if (i < this._channelStateOn.Length &&
                            this._channelStateOn[i] == true)
                        {
                            BaseGlobals.DrawIcon(g, this._channelOnIcon, startX + 8 + ((i - 8) * 23), 40, true);
                        }
                        else
                        {
                            BaseGlobals.DrawIcon(g, this._channelOffIcon, startX + 8 + ((i - 8) * 23), 40, true);
                        }
                    }
                }
            }
        }
    }

}

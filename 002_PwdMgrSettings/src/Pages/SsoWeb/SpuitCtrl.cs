/*
 * Lets the user pick an on-screen element, or a browser, by dragging from a button while native
 * code watches where the mouse goes. Each pick follows the same steps. It clears message_json and
 * registers NativeCallback through a native start call. It then runs a blocking WPF drag with a
 * dummy payload, which keeps the mouse busy until release. In finally it clears the cursor
 * override and calls the matching native end. NativeCallback stores JSON reported by native code,
 * and the Do method returns that JSON, or null if nothing was reported.
 */
using PwdMgrCsCore.Data;
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WrapForCS;

namespace PwdMgrSettings.Pages.SsoWeb
{
	class SpuitCtrl
	{
		/// <summary>
		/// The delegate handed to native code has to stay reachable for as long as native code may
		/// call it. Keeping it in this field holds it alive after the start call returns.
		/// </summary>
		private SsoWebNativeAPI.Callback? callback = null;
		/// <summary>
		/// This field is written by NativeCallback and read by the Do methods. If the callback
		/// fires more than once, the last JSON wins.
		/// </summary>
		private string? message_json;
		private FrameworkElement element;
		private Cursor spuit = new Cursor(Application.GetResourceStream(new Uri("/Resources/cursor_32px.cur", UriKind.Relative)).Stream);

		public SpuitCtrl(FrameworkElement _element)
		{
			element = _element;
		}

		public string? DoElementSelection(
            	Object sender
            , WebSsoData.ACTION_TYPE action_type
		)
		{
			// The payload is an empty string, and the allowed effect is None, so nothing is ever
			// dropped. The drag only serves to hold the mouse until the button is released.
			DataObject dummyData = new DataObject();
			dummyData.SetData(DataFormats.StringFormat, "");

			Cursor backupCursor = element.Cursor;
			message_json = null;
			try
			{
				callback = new SsoWebNativeAPI.Callback(NativeCallback);
				SsoWebNativeAPI.SpuitStart(action_type, callback);

				Mouse.OverrideCursor = spuit;
				Button? dragSource = sender as Button;
				DragDrop.AddGiveFeedbackHandler(element, new GiveFeedbackEventHandler(GiveFeedbackHandler));
				// This call blocks until the mouse is released. Afterwards message_json holds
				// whatever NativeCallback last stored, or null.
				DragDrop.DoDragDrop(dragSource, dummyData, DragDropEffects.None);
				DragDrop.RemoveGiveFeedbackHandler(element, new GiveFeedbackEventHandler(GiveFeedbackHandler));

				element.Cursor = backupCursor;
			}
			catch(Exception ex)
			{
				// Passed on so the caller reports it instead of taking it for an empty pick.
				Trace.WriteLine(ex.Message);
				throw;
			}
			finally
			{
				// This runs on every path, so the spuit cursor is never left in place and the
				// native pick always ends.
				Mouse.OverrideCursor = null;
				SsoWebNativeAPI.SpuitEnd();
			}
			return message_json;
		}

		public string? DoBrowserSelection(
        	Object sender
		)
		{
			DataObject dummyData = new DataObject();
			dummyData.SetData(DataFormats.StringFormat, "");

			Cursor backupCursor = element.Cursor;
			message_json = null;
			try
			{
				callback = new SsoWebNativeAPI.Callback(NativeCallback);
 				// Same sequence as DoElementSelection, but it uses the native browser-pick start
 				// and end calls and takes no action type.
 				SsoWebNativeAPI.SpuitBodyStart(callback);

				Mouse.OverrideCursor = spuit;
				DragDrop.AddGiveFeedbackHandler(element, new GiveFeedbackEventHandler(GiveFeedbackHandler));
				DragDrop.DoDragDrop(sender as Button, dummyData, DragDropEffects.None);
				DragDrop.RemoveGiveFeedbackHandler(element, new GiveFeedbackEventHandler(GiveFeedbackHandler));

				element.Cursor = backupCursor;
			}
			catch(Exception ex)
			{
				Trace.WriteLine(ex.Message);
			}
			finally
			{
				Mouse.OverrideCursor = null;
				SsoWebNativeAPI.SpuitBodyEnd();
			}
			Trace.WriteLine("Browser Information: " + message_json);
			return message_json;
		}

		public void GiveFeedbackHandler(object sender, GiveFeedbackEventArgs e)
		{
			// Marking the event handled and turning off the default cursors stops WPF from showing
			// its no-drop cursor for effect None. The spuit cursor stays visible instead.
			e.Handled = true;
			e.UseDefaultCursors = false;
			Mouse.OverrideCursor = spuit;
		}

		public void NativeCallback(string json)
		{
			// Dispatcher.Invoke runs the store on the UI thread and waits for it to finish, so
			// message_json is written on the same thread that reads it.
			Application.Current.Dispatcher.Invoke(() =>
			{
				try
				{
					if (DebugCtrl.OutputDetailData)
					{
						Trace.WriteLine("[Detail] Spuit Data: " + json);
					}
					message_json = json;
				}
				catch (Exception ex)
				{
					Trace.WriteLine(ex.Message);
				}
			});
		}
	}
}

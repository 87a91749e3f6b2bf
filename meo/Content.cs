/*
 * Keeps the document inside a page hosted by a WebBrowser control and moves it to and from disk by
 * invoking the page's script functions. Every public member runs its work through the inherited
 * HandleApiMethodCall wrapper, so calls are serialized under the model's lock and change events
 * fire when each call ends. Whether the document needs saving comes from two counters: the
 * revision reported by the page script and the revision recorded at the last load or save. Opening
 * a file may first upgrade its text through Migrations, then loads it as "meo" and adds it to the
 * recent-files list.
 */
using System;
using log4net;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;

namespace meo
{
	public class Content : FileModel, IModel
	{
		/// <summary>
		/// The browser must already hold the page that defines the cpw_meo_arm_* script functions
		/// before any other member is called, because every member goes through m_Browser.Document.
		/// </summary>
		public Content(WebBrowser b)
		{
			m_Browser = b;
		}
		public void New()
		{
			HandleApiMethodCall(() => LockedNew());
		}
		public void Open(string filename)
		{
			HandleApiMethodCall(() =>
			{
				log.DebugFormat("filename=\"{0}\"", filename);
				// A missing file or an empty name falls back to an empty document instead of
				// failing, so Open(null) behaves like New().
				if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
				{
					LockedNew();
				}
				else
				{
					// The read sits outside the try, so an I/O error here surfaces as the
					// wrapper's exception rather than the message box below.
					string text = File.ReadAllText(filename);
					try
					{
						Migrations m = new Migrations();
						if (m.InitMigrationsNeedUpgrade(text))
						{
							m.Upgrade();
							text = m.Serialize();
						}
						// The name is set before parsing; if parsing throws, the catch path calls
						// LockedNew, which resets it to null.
						CurrentFileName = filename;
						// Парсим meo формат во внутренние структуры
						Locked_setContentTextMeo_NoNeedSave(text);
						// The file is added to the recent list only after a successful parse.
						FileHelper.AddAndSaveRecent(FileHelper.LoadRecent(), filename);
					}
					catch (Exception e)
					{
						log.Error(string.Format("can not read file \"{0}\"", filename),e);
						MessageBox.Show(string.Format("Ошибка чтения файла \"{0}\"",filename));
						LockedNew();
					}
				}
			});
		}
		public void Save()
		{
			HandleApiMethodCall(() => LockedSave());
		}
		public void SaveAs(string filename)
		{
			HandleApiMethodCall(() =>
			{
				CurrentFileName = filename;
				// The name must be assigned first, because LockedSave writes to whatever
				// CurrentFileName holds.
				LockedSave();
				FileHelper.AddAndSaveRecent(FileHelper.LoadRecent(), filename);
			});
		}
		public string getContentText(string format)
		{
			return HandleApiMethodCall(() =>
			{
				return Locked_getDump(format);
			});
		}
		public void setContentText(string meo_content, string format)
		{
			HandleApiMethodCall(() =>
			{
				// Formats other than "mec" and "mee" keep the current file name.
				if ("mec" == format || "mee" == format)
				{
					// Задаём фиктивное имя для подавления сохранения поверх
					CurrentFileName = null; 
				}
				// Sets the saved revision to -1, so the loaded content reports that it needs
				// saving.
				Locked_setContentText_NeedSave(meo_content, format);
			});
		}

		public bool isOgranizationValid()
		{
			return HandleApiMethodCall(() =>
			{
				HtmlDocument d = m_Browser.Document;
				log.Debug("invoke javascript cpw_meo_arm_IsOgranizationValid {");
				object o = d.InvokeScript("cpw_meo_arm_IsOrganizationValid");
				log.Debug("invoke javascript cpw_meo_arm_IsOgranizationValid {");
				// Boolean.Parse accepts only "True" or "False", ignoring case; any other script
				// result throws, and the wrapper rethrows it wrapped.
				return Boolean.Parse(o.ToString());
			});
		}

		public int getInvalidRecordsCount()
		{
			return HandleApiMethodCall(() =>
			{
				HtmlDocument d = m_Browser.Document;
				log.Debug("invoke javascript cpw_meo_arm_GetInvalidCardsCount {");
				object o = d.InvokeScript("cpw_meo_arm_GetInvalidCardsCount");
				log.Debug("invoke javascript cpw_meo_arm_GetInvalidCardsCount {");
				return int.Parse(o.ToString());
			});
		}

		public int getRecordsCount()
		{
			return HandleApiMethodCall(() =>
			{
				HtmlDocument d = m_Browser.Document;
				log.Debug("invoke javascript cpw_meo_arm_GetCardsCount {");
				object o = d.InvokeScript("cpw_meo_arm_GetCardsCount");
				log.Debug("invoke javascript cpw_meo_arm_GetCardsCount {");
				return int.Parse(o.ToString());
			});
		}

		public string getDefaultFileName()
		{
			return HandleApiMethodCall(() =>
			{
				HtmlDocument d = m_Browser.Document;
				object o = d.InvokeScript("cpw_meo_arm_GetDefaultFileName");
				if (o != null)
				{
					return o.ToString();
				}
				return null;
			});
		}

		/// <summary>
		/// Read without the lock, so the counters may be mid-update during a wrapped call on
		/// another thread.
		/// </summary>
		public bool NeedSave
		{
			get
			{
				bool isModified = (m_CurrentRevision != m_SavedRevision);
				if (isModified)
				{
					log.Debug("NeedSave {");
					log.DebugFormat("m_CurrentRevision={0}, m_SavedRevision={1}", m_CurrentRevision, m_SavedRevision);
					log.Debug("NeedSave } return true;");
				}
				return isModified;
			}
		}

		public void UpdateRevision()
		{
			// No start and end log lines, but NeedSaveChange still fires when the revision crosses
			// the saved one, e.g. saved 5 with current going from 5 to 6.
			UnloggedHandleApiMethodCall(() => LockedUpdateRevision_GetCurrentRevision());
		}

		/// <summary>
		/// Returns null when the browser has no document; otherwise returns the script's result as
		/// text.
		/// </summary>
		string Locked_getDump(string format)
		{
			HtmlDocument d = m_Browser.Document;
			if (null != d)
			{
				object o = d.InvokeScript("cpw_meo_arm_GetContentToFile", new object[] { format });
				return o.ToString();
			}
			return null;

		}

		#region Locked

		void LockedNew()
		{
			log.Debug("LockedNew {");
			CurrentFileName = null;
			m_Browser.Document.InvokeScript("cpw_meo_arm_ClearContent");
			// Recording the revision after the clear makes the empty document count as saved.
			LockedUpdateRevision_NoNeedSave();
			log.Debug("LockedNew }");
		}

		void LockedSave()
		{
			log.Debug("LockedSave {");
			log.DebugFormat("m_CurrentRevision={0}, m_SavedRevision={1}", m_CurrentRevision, m_SavedRevision);
			object o = Locked_getDump("meo");
			log.DebugFormat("CurrentFileName={0}", CurrentFileName);
			// Requires a non-null CurrentFileName; New and the "mec"/"mee" imports leave it null,
			// so Save then throws inside the wrapper.
			File.WriteAllText(CurrentFileName, o.ToString());
			LockedUpdateRevision_NoNeedSave();
			log.Debug("LockedSave }");
		}

		#endregion Locked

		/// <summary>
		/// If the document or the script result is missing, the previous m_CurrentRevision is kept
		/// and only an error is logged.
		/// </summary>
		int LockedUpdateRevision_GetCurrentRevision()
		{
			HtmlDocument d = m_Browser.Document;
			if (null == d)
			{
				log.Error("in LockedUpdateRevision_GetCurrentRevision (null == doc)!");
			}
			else
			{
				object rev_obj = d.InvokeScript("cpw_meo_arm_GetContentRevision");
				if (null == rev_obj)
				{
					log.Error("in LockedUpdateRevision_GetCurrentRevision cpw_meo_arm_GetContentRevision returns null!");
				}
				else
				{
					m_CurrentRevision = int.Parse(rev_obj.ToString());
				}
			}
			return m_CurrentRevision;
		}

		void LockedUpdateRevision_NoNeedSave()
		{
			m_SavedRevision = LockedUpdateRevision_GetCurrentRevision();
		}

		int Locked_setContentText_GetCurrentRevision(object meo_content, string format)
		{
			HtmlDocument d = m_Browser.Document;
			d.InvokeScript("cpw_meo_arm_SetContentFromFile", new object[] { meo_content,format });
			return LockedUpdateRevision_GetCurrentRevision();
		}

		void Locked_setContentText_NeedSave(object content_text, string format)
		{
			Locked_setContentText_GetCurrentRevision(content_text, format);
			// -1 acts as a saved revision that the script is not expected to report, so NeedSave
			// stays true until the next save or load.
			m_SavedRevision = -1;
		}

		void Locked_setContentTextMeo_NoNeedSave(object meo_content)
		{
			// The saved revision equals the revision after loading, so a freshly opened file
			// reports no need to save.
			m_SavedRevision = Locked_setContentText_GetCurrentRevision(meo_content,"meo");
		}
		WebBrowser m_Browser;
	}
}

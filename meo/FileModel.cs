/*
 * Holds the state shared by file-backed models and the wrapper their API calls run through: the
 * current file name plus two revision counters whose inequality means unsaved changes. Each call
 * takes lock(this) and runs inside an ApiMethodCallHandler that snapshots the name and counters on
 * entry. On dispose the handler compares them and raises CurrentFileNameChange and/or
 * NeedSaveChange. Exceptions from the wrapped code are logged and rethrown inside a new Exception.
 * Because Monitor is reentrant, nested calls on the same thread enter again, and each nested
 * wrapper takes and compares its own snapshot.
 */
using System;
using log4net;
using System.Windows.Forms;
using System.Diagnostics;

namespace meo
{
	/// <summary>
	/// Модель файла: имя текущего файла и признак необходимости сохранения.
	/// Вызовы API выполняются через HandleApiMethodCall (с блокировкой),
	/// после вызова генерируются события об изменении имени файла и
	/// необходимости сохранения.
	/// </summary>
	public class FileModel : IFileModel
	{
		/// <summary>
		/// Static and typed to FileModel, so derived classes log under this category.
		/// </summary>
		protected static ILog log = LogManager.GetLogger(typeof(FileModel));
		public event EventHandler CurrentFileNameChange;
		public event EventHandler NeedSaveChange;
		
		string m_CurrentFileName;
		/// <summary>
		/// Set by derived classes; when it equals m_SavedRevision there are no unsaved changes.
		/// </summary>
		protected int m_CurrentRevision;
		protected int m_SavedRevision;

		void LockedFireNeedSaveChange()
		{
			log.Debug("LockedFireNeedSaveChange {");
			if (NeedSaveChange != null)
			{
				// Handlers run with null EventArgs while the lock is still held, so a handler
				// calling back into the model on the same thread re-enters it.
				NeedSaveChange(this, null);
			}
			log.Debug("LockedFireNeedSaveChange }");
		}

		void LockedFireCurrentFileNameChange()
		{
			log.Debug("LockedFireCurrentFileNameChange {");
			log.DebugFormat("m_CurrentRevision={0}, m_SavedRevision={1}",m_CurrentRevision,m_SavedRevision);
			if (CurrentFileNameChange != null)
			{
				CurrentFileNameChange(this, null);
			}
			log.Debug("LockedFireCurrentFileNameChange }");
		}

		class ApiMethodCallHandlerBase : IDisposable
		{
			/// <summary>
			/// Returns the frame just after the first method named HandleApiMethodCall..., which is
			/// the public API method that called the wrapper. Stopping one short of the end keeps i
			/// + 1 inside the array. UnloggedHandleApiMethodCall does not match the prefix, and 3
			/// is the fallback when nothing matches.
			/// </summary>
			int FindHandleApiMethodCallFrame(StackFrame[] frames)
			{
				for (int i = 0; i < frames.Length - 1; i++)
				{
					string method_name = frames[i].GetMethod().Name;

					if (method_name.StartsWith("HandleApiMethodCall"))
					{
						return i + 1;
					}
				}
				return 3;
			}
			private void LogApiMethod(string postfix)
			{
				StackTrace st = new StackTrace();
				StackFrame[] frames = st.GetFrames();
				int callApiFrameIndex = FindHandleApiMethodCallFrame(frames);
				StackFrame apiMethodFrame = st.GetFrame(callApiFrameIndex);
				string method_name = apiMethodFrame.GetMethod().Name;

				log.Debug(method_name + postfix);
			}
			bool DoTraceStartAndFinish = true;
			public ApiMethodCallHandlerBase()
			{
				// This virtual call runs before any derived constructor body, so an override must
				// not depend on fields that the derived constructor sets.
				OnBeforeApiMethodCall();
			}
			public ApiMethodCallHandlerBase(bool aDoTraceStartAndFinish)
			{
				DoTraceStartAndFinish = aDoTraceStartAndFinish;
				OnBeforeApiMethodCall();
			}
			protected virtual void OnBeforeApiMethodCall()
			{
				if (DoTraceStartAndFinish)
				{
					LogApiMethod(" {");
				}
			}
			protected virtual void OnAfterApiMethodCall()
			{
				if (DoTraceStartAndFinish)
				{
					LogApiMethod(" }");
				}
			}
			public void Dispose()
			{
				OnAfterApiMethodCall();
			}

			/// <summary>
			/// Returns the exception instead of throwing it so the caller can write throw; the
			/// original exception stays as InnerException with its stack trace.
			/// </summary>
			public Exception ProcessException(Exception e)
			{
				log.Error(e);

				return new Exception("Exception with content", e);
			}
		}

		protected void UnloggedHandleApiMethodCall(Action code)
		{
			lock (this) // Обеспечиваем обработку вложенных вызовов в одном потоке
			{
				// Passing false only turns off the start and end log lines; change events still
				// fire on dispose.
				using (ApiMethodCallHandler handler = new ApiMethodCallHandler(this,false))
				{
					try
					{
						code();
					}
					catch (Exception e)
					{
						throw handler.ProcessException(e);
					}
				}
			}
		}

		protected void HandleApiMethodCall(Action code)
		{
			lock (this) // Обеспечиваем обработку вложенных вызовов в одном потоке
			{
				using (ApiMethodCallHandler handler = new ApiMethodCallHandler(this))
				{
					try
					{
						code();
					}
					catch (Exception e)
					{
						throw handler.ProcessException(e);
					}
				}
			}
		}
		protected T HandleApiMethodCall<T>(Func<T> code)
		{
			lock (this) // Обеспечиваем обработку вложенных вызовов в одном потоке
			{
				using (ApiMethodCallHandler handler = new ApiMethodCallHandler(this))
				{
					try
					{
						// Dispose runs after the result is computed and before the caller receives
						// it, so events fire first.
						return code();
					}
					catch (Exception e)
					{
						throw handler.ProcessException(e);
					}
				}
			}
		}

		class ApiMethodCallHandler : FileModel.ApiMethodCallHandlerBase
		{
			private string old_CurrentFileName;
			private int old_CurrentRevision;
			private int old_SavedRevision;
			FileModel m_Model;
			internal ApiMethodCallHandler(FileModel m)
				: base()
			{
				m_Model = m;
				// The snapshot is taken after the base constructor has logged the entry line.
				old_CurrentFileName = m_Model.m_CurrentFileName;
				old_CurrentRevision = m_Model.m_CurrentRevision;
				old_SavedRevision = m_Model.m_SavedRevision;
			}
			internal ApiMethodCallHandler(FileModel m, bool aDoTraceStartAndFinish)
				: base(aDoTraceStartAndFinish)
			{
				m_Model = m;
				old_CurrentFileName = m_Model.m_CurrentFileName;
				old_CurrentRevision = m_Model.m_CurrentRevision;
				old_SavedRevision = m_Model.m_SavedRevision;
			}
			protected override void OnBeforeApiMethodCall()
			{
				base.OnBeforeApiMethodCall();
			}
			/// <summary>
			/// Also runs while an exception unwinds, so events reflect partial changes. Example:
			/// opening a file changes the name from null to a path, firing CurrentFileNameChange;
			/// the revisions go from 0/0 to 3/3, so neither state counts as modified and
			/// NeedSaveChange stays quiet.
			/// </summary>
			protected override void OnAfterApiMethodCall()
			{
				// По изменениям имени файла
				if (old_CurrentFileName != m_Model.m_CurrentFileName)
				{
					m_Model.LockedFireCurrentFileNameChange();
				}

				// По изменениям НЕобходимости сохранения
				bool old_isModified = (old_CurrentRevision != old_SavedRevision);
				bool new_isModified = (m_Model.m_CurrentRevision != m_Model.m_SavedRevision);
				if (old_isModified != new_isModified)
				{
					m_Model.LockedFireNeedSaveChange();
				}
				base.OnAfterApiMethodCall();
			}
		}

		public string CurrentFileName
		{
			get { return m_CurrentFileName; }
			// Assigning here fires nothing by itself; the change is detected only when the
			// enclosing wrapped call ends.
			protected set { m_CurrentFileName = value; }
		}
	}
}

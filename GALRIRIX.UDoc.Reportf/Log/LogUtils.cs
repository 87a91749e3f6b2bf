/*
 * Keeps the shared list of empty-parameter log entries and runs the log form obtained from
 * Log.Instance. RunFormLog loads that list into the form and applies a stored position if there is
 * one. When the form closes, the position is cleared and the instance disposed. CloseLogForm
 * disposes the instance directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GALRIRIX.UDoc.Reportf.Log
{
	internal static class LogUtils
	{

		public static List<KeyValuePair<KeyValuePair<string, string>, bool>> LogInsertingEmptyParameters
        {
            get
            {
                return _logInsertingEmptyParameters;
            }
            set
            {
                _logInsertingEmptyParameters = value;
            }
        }

        /// <summary>
        /// Показать форму Лога
        /// </summary>
        /// <param name="parentForm">Родительский класс</param>
        public static void RunFormLog(System.Windows.Forms.Form parentForm)
		{
			var log=Log.Instance;
		    log.LogParentForm= parentForm;
            log.DataLoadAndRunForm(_logInsertingEmptyParameters);

            // The stored position is applied after DataLoadAndRunForm has loaded the data.
            if (_positionLog != null) log.Location = _positionLog.Value;
            // Each call adds this handler, which forgets the stored position and disposes the
            // instance once the form closes.
            log.Closed += LogClosed; 
		}
		
		static void LogClosed(object sender, EventArgs e)
		{
			_positionLog=null;
		    Log.Instance.Dispose();
		}
		
       /// <summary>
       /// Позиционирует Лог-форму
       /// </summary>
       /// <param name="x">Координата x</param>
       /// <param name="y">Координата y</param>
       public static void SetPosition(int x,int y)
       {
           // Takes effect on the next RunFormLog and is cleared when that form closes.
           _positionLog=new Point(x, y);	
       }
       
        /// <summary>
       /// Закрывает Лог-форму (Dispose)
       /// </summary>
       public static void CloseLogForm()
       {
       	 var log=Log.Instance;
       	 log.Dispose();
       }
		
       private static List<KeyValuePair<KeyValuePair<string, string>, bool>> _logInsertingEmptyParameters = new List<KeyValuePair<KeyValuePair<string, string>, bool>>();

        private static Point? _positionLog = null;
	}
}

/*
 * Fills a report from a byte-based template, such as RTF, by sending each template byte to one of
 * five writers. Processing first calls GetFonts, which reads the template as code page 1251 and
 * parses its font table into Fonts. When no font there has charset 204, GetFonts adds a Calibri
 * entry and swaps in a rewritten stream. The first charset 204 font becomes the static Font. The
 * byte loop then switches writers on '#', '[', ']', '$', '(' and ')' through ChangeWriter, which
 * keeps the current writer in the static WriterByContext. At the end the log form is shown or
 * closed, and ShowLog and ParentLogForm are reset.
 */
using System;
using System.IO;
using System.Web;
using System.Linq;
using System.Text;
using System.Data;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using GALRIRIX.UDoc.Reportf.Log;

namespace GALRIRIX.UDoc.Reportf
{
    /// <summary>
    /// Holds one font table entry: its name, its \f number and its \fcharset value, where 204 is
    /// the RTF Cyrillic charset.
    /// </summary>
    public class Font
    {
        public Font(string Name, int Number, int Fcharset)
        {
            this.Name = Name;
            this.Number = Number;
            this.Fcharset = Fcharset;
        }

        public Font()
        {

        }

        public string Name { get; set; }

        public int Number { get; set; }

        public int Fcharset { get; set; }
    }
	
    public class Engine
    {
        /// <summary>
        /// Each Processing run sets this to the first charset 204 font in the template, or to a
        /// placeholder named "NULL" with number 0 when there is none.
        /// </summary>
        public static Font Font { get; set; }

        /// <summary>
        /// Forwards to the list held by LogUtils; Processing replaces it with an empty list at the
        /// start of every run, so its entries only cover the latest run.
        /// </summary>
        public static List<KeyValuePair<KeyValuePair<string, string>, bool>> LogInsertingEmptyParameters
        {
            get
            {
                return LogUtils.LogInsertingEmptyParameters;
            }
            set
            {
                LogUtils.LogInsertingEmptyParameters = value;
            }
        }

        private static System.Windows.Forms.Form _parentLogForm = null;

        private static Dictionary<String, Boolean> CheckTableOnLast = new Dictionary<String, Boolean>();

        private static Boolean _showLog = false;

        private static BaseWriter WriterByContext = null;

        /// <summary>
        /// Read at the end of Processing to choose between showing and closing the log form, then
        /// reset to false, so it must be set again before each run that should show the log.
        /// </summary>
        public static Boolean ShowLog
        {
            set { _showLog = value; }
            get { return _showLog; }
        }

        /// <summary>
        /// Turns one entry's text, such as {\f1\fswiss\fcharset204 Arial;, into a Font. The name is
        /// the last run of letters and spaces ending in ';', with an optional parenthesized word,
        /// trimmed: here " Arial;" gives Arial. Number comes from the first \f followed by digits,
        /// which is 1 here because \fswiss does not match. Fcharset comes from the \fcharset
        /// digits, 204. When either is missing it stays 0.
        /// </summary>
        private static Font ParseFont(string strfont)
        {
            Font font = new Font();
            MatchCollection s = Regex.Matches(strfont, @"([a-z]|[A-Z]|( ))+(\(\w+\))?\;");            
            font.Name = s[s.Count - 1].Value.Replace(";", string.Empty).Trim();
            var d=Regex.Match(strfont, @"\\f(\d+)").Value.Replace(@"\f", string.Empty);
            int i;
            if (int.TryParse(d,out i)) font.Number = i;
            d=Regex.Match(strfont, @"\\fcharset(\d+)").Value.Replace(@"\fcharset", string.Empty);
            if (int.TryParse(d,out i)) font.Fcharset = i;
            return font;
        }

        /// <summary>
        /// Получить словаь шрифтов
        /// </summary>
        /// <param name="rtf"></param>
        /// <returns></returns>
        private static IList<Font> ParseFonttbl(string rtf,ref Stream tpl)
        {
            // Matches the whole \fonttbl group, whose entries are {...;} groups that may be
            // separated by line breaks; .+ does not cross a line break.
            Match wordFonttbl = Regex.Match(rtf, @"\{\\fonttbl((\{.+\;\})|\r|\n)+\}");

            string txtFonttbl = string.Empty;

            if (!string.IsNullOrEmpty(wordFonttbl.Value))
            {
                // Strips the leading {\fonttbl (9 characters) and the final closing brace, leaving
                // only the entry groups.
                txtFonttbl = wordFonttbl.Value.Substring(9, wordFonttbl.Value.Length - 10);
            }

            StringBuilder strBuild = new StringBuilder(); 
            int countOpenBraces = 0;

            IList<Font> fonts = new List<Font>();

            bool findCalibri = false;

            // Tracks brace depth. When a brace closes depth 1, the text gathered since the
            // previous such close is one entry, so groups nested inside an entry stay in its text.
            // The closing brace is appended after the reset, so each later buffer starts with it;
            // ParseFont's patterns ignore it.
            foreach(char c in txtFonttbl)
            {
                if (c=='{' ) countOpenBraces++;
                else
                    if (c=='}')
                  {
                      if (countOpenBraces==1) {
                          Font font=ParseFont(strBuild.ToString());
                          // Any charset 204 font in the table stops Calibri from being added.
                          findCalibri=findCalibri || font.Fcharset==204;
                          fonts.Add(font);
                          strBuild.Length=0;
                      }
                      countOpenBraces--;
                  }
                
                strBuild.Append(c);
            }
            
            // Also taken when the table is missing or has no entries, since findCalibri then stays
            // false.
            if (!findCalibri) {
            	
            	string newRTF =rtf;
            	
            	// The Calibri entry takes the next free font number, one above the highest; for
            	// example, \f0 and \f2 give \f3.
            	if (newRTF.IndexOf(@"\fonttbl")>0)
            	{
               	  // Добавляем шрифт Calibri для кириллицы
            	  int number=fonts.Select(f => f.Number + 1).DefaultIfEmpty(0).Max();
            	  // With charset 204, this entry is the one Processing later picks as Font.
            	  string addedFont=@"{\f"+ number.ToString() + @"\fnil\fcharset204 Calibri;}";
                  fonts.Add(new Font(){Name="Calibri",Number=number,Fcharset=204});
                  // Inserted just before the table's closing brace, so it becomes the last entry;
                  // Replace then swaps the old table text for the new one wherever it occurs.
                  string fonttbl= wordFonttbl.Value.Insert(wordFonttbl.Value.Length-1,addedFont); 
                  newRTF=newRTF.Replace(wordFonttbl.Value,fonttbl );
                  // The rewritten template is encoded back with code page 1251, as GetFonts read it,
                  // and replaces the caller's stream.
                  tpl = new MemoryStream(System.Text.Encoding.GetEncoding(1251).GetBytes(newRTF));
            	}
            	
            }
            return fonts; 
        }
        

        /// <summary>
        /// Список шрифтов
        /// </summary>
        public static IList<Font> Fonts
        {
            // Holds the list from the latest GetFonts call.
            get { return _Fonts; }
            
            set { _Fonts=value; }
        }
        
        
        /// <summary>
        /// Родительская форма для Log-формы
        /// </summary>
        public static System.Windows.Forms.Form ParentLogForm
        {
            // Write-only; Processing passes it to the log form and then sets it back to null.
            set { _parentLogForm = value;}
        }

        /// <summary>
        /// Parses the template's font table into Fonts. ReadToEnd moves the stream to its end, so
        /// the saved position is restored afterwards on whichever stream tpl now refers to, the
        /// original or the rewritten one. The caller then reads the template from where it was, and
        /// the ref parameter lets it see a swapped stream.
        /// </summary>
        public static IList<Font> GetFonts(ref Stream tpl)
        {
            if (_Fonts!=null) _Fonts=null;
        	long s=tpl.Position;
            _Fonts=ParseFonttbl(new StreamReader(tpl, Encoding.GetEncoding(1251)).ReadToEnd(),ref tpl);
            tpl.Position=s;
            return _Fonts;
        }

        /// <summary>
        /// Shared by Fonts and GetFonts; each GetFonts call replaces it.
        /// </summary>
        private static IList<Font> _Fonts=null;
        
        /// <summary>
        /// Runs one substitution; isLast is only passed on to the FunctionWriter.
        /// </summary>
        public static bool Do(Stream tpl,IContext context,Stream report,bool isLast)
        {
            return Processing(tpl,context,report,isLast);
        	
        }
        
        /// <summary>
        /// Same as the other overload with isLast false.
        /// </summary>
        public static bool Do(Stream tpl,IContext context,Stream report)
        {
        	return Processing(tpl,context,report,false);
        }
        
        
        
        
        /// <summary>
        /// Список функций
        /// </summary>
        public static IList<IFunctions> StoreFunctions {get;set;}
        
        /// <summary>
        /// Прогнать подстановку записи.
        /// </summary>
        public static bool Processing(Stream tpl,IContext context,Stream report,bool isLast)
        {
        	
        	  // Starts an empty log list, so only what this run records is shown.
        	  LogInsertingEmptyParameters = new List<KeyValuePair<KeyValuePair<string, string>, bool>>();
        	
              IStore data=context.Store;
              
              // When the context has no store, StoreFunctions keeps the value from an earlier run.
              if (data!=null)
        	  StoreFunctions= data.FuntionsStore;
            
              int CountOpen = 0;
              
              bool functionClose = false;
              char NewChar;
            
              // Text and table writers write to the report, and the parameter and function writers
              // work on the context. The null writer receives the bytes between a table's closing
              // ']' and the '#' that ends it.
              TextWriter TxtClip = new TextWriter(report);
              ParamWriter ParamClip = new ParamWriter(context);
              TableWriter TableClip = new TableWriter(report);
              NullWriter NullClip = new NullWriter();
              FunctionWriter functionClip = new FunctionWriter(context,isLast);
        
              // May replace the local tpl with a rewritten MemoryStream that holds an added
              // Calibri font. The caller's own stream object is not replaced, because Processing
              // does not take tpl by reference.
              IList<Font> Fonts=GetFonts(ref tpl);
              
              Font=new Font("NULL",0,0);
              
              // Takes the first charset 204 font in table order; when GetFonts added Calibri, that
              // entry is the only one.
              foreach (Font f in Fonts) {
              	if (f.Fcharset==204) {
              	    Font=f;
              	    break;
              	}
              }

              // Every run starts in the text context, whatever writer the previous run ended in.
              WriterByContext = TxtClip;
            
              while (tpl.Position < tpl.Length)
              {
                  // Each byte becomes one char on its own, so multi-byte sequences are never
                  // combined; markers must be single-byte ASCII.
                  NewChar = (char)tpl.ReadByte();
            
                  // CountOpen counts square brackets in every context over the whole template; the
                  // table checks below use it to find the outermost pair.
                  if (NewChar == '[')
                      CountOpen++;
                  else if (NewChar == ']')
                      CountOpen--;
			     
                    // A '(' after a closed argument list, while still in the function context,
                    // clears functionClose. A later '#' is then written inside the function
                    // instead of leaving it.
                    if (NewChar=='(')
                    {
                    	if (functionClose && IsFunctionContext())
                    	{
                    		functionClose=false;
                    	}
                    }
                    
                  // In "Sum: #Total#", "Sum: " goes to the text writer, the first '#' switches to
                  // the parameter writer, "Total" goes there, and the second '#' switches back. A
                  // table is written as #[...]#: '[' at depth 1 in the parameter context opens the
                  // table writer, the ']' that brings depth back to 0 moves to the null writer,
                  // and the next '#' returns to text. Switching markers are not written.
                  if (IsTxtContext() && NewChar == '#')
                      ChangeWriter(ParamClip);
                  else
                      if (IsParamContext() && NewChar=='#')
                      ChangeWriter(TxtClip);
                  else
                      if(IsParamContext() && NewChar=='$')
                  {
                      // '$' is pushed after the switch, so the function writer receives it as its
                      // first byte, as in #$Sum(a,b)#.
                      ChangeWriter(functionClip);
                      WriterByContext.PushToStream(ref NewChar);
                  } 
                  else
                     if (IsFunctionContext() && NewChar == ')')
                  {
                  	 // Marks the end of the argument list; the ')' is still written, and only a
                  	 // following '#' leaves the function context.
                  	 functionClose=true;
                     WriterByContext.PushToStream(ref NewChar);     
                  } else
                  if (IsFunctionContext() && functionClose!=false && NewChar=='#')
                  {
                      // Closes a function such as #$Sum(a,b)# and returns to text; this '#' is not
                      // written.
                      ChangeWriter(TxtClip);
                      functionClose=false;     
                  }
                  else
                                        if (IsParamContext() && NewChar == '[' && CountOpen == 1)
                      ChangeWriter(TableClip);
                  else
                                        if (IsTableContext() && NewChar == ']' && CountOpen == 0)
                      ChangeWriter(NullClip);
                  else
                                        if (IsNullContext() && NewChar == '#')
                      ChangeWriter(TxtClip);
                  else
                      WriterByContext.PushToStream(ref NewChar);
                  
              }
              
              // The log form is shown or disposed after every run, and both settings are then
              // reset, so ShowLog and ParentLogForm apply to a single run.
              if (_showLog)
              {
              	LogUtils.RunFormLog(_parentLogForm);
              }
              else LogUtils.CloseLogForm();
              _parentLogForm = null;
              _showLog = false;
              
              // Every run that reaches this point returns true.
              return true;
        }
        
        /// <summary>
        /// The outgoing writer is told its successor and then ended with OnEnd. The new writer then
        /// becomes current and gets OnStart, all before the next byte is read.
        /// </summary>
        public static void ChangeWriter(BaseWriter NewWriteContext)
        {
            WriterByContext.ChangeToWriter(NewWriteContext);
            WriterByContext.OnEnd();
            WriterByContext = NewWriteContext;
            WriterByContext.OnStart();
        }
        
        /// <summary>
        /// These tests read the static current writer, which Processing sets; a run started while
        /// another is going would share it.
        /// </summary>
        public static Boolean IsParamContext()
        {
            return WriterByContext.Identifier == TypeWriter.PARAM;
        }

        public static Boolean IsTableContext()
        {
            return WriterByContext.Identifier == TypeWriter.TABLE;
        }

        public static Boolean IsTxtContext()
        {
            return WriterByContext.Identifier == TypeWriter.TEXT;
        }

        public static Boolean IsNullContext()
        {
            return WriterByContext.Identifier == TypeWriter.NULL;
        }

        public static Boolean IsFunctionContext()
        {
            return WriterByContext.Identifier == TypeWriter.FUNCTION;
        }

        /// <summary>
        /// Метод задает положение Лога на экране
        /// </summary>
        /// <param name="x">Коордианта x</param>
        /// <param name="y">Координата y</param>
        public static void SetPositionLog(int x,int y)
        {
            // The position is kept in LogUtils and applied when the log form is next shown, until
            // that form closes.
            LogUtils.SetPosition(x, y);
        }
    }
}

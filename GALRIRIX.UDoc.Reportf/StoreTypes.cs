/*
 * Implements the four node kinds of the parameter tree. ObjectParameter maps names to child nodes,
 * StringParameter holds one fixed text, and CollectionParameter holds an ordered list of nodes.
 * FunctionParameter keeps a function name, its arguments and the delegate that computes its text.
 * Each node has a settable Parent link to its container.
 */
using System.Collections.Generic;

namespace GALRIRIX.UDoc.Reportf
{
    public class ObjectParameter : Dictionary<string, IParameter>, IObjectParameter
    {

        public IParameter Parent { get; set; }

        /// <summary>
        /// Uses the dictionary indexer, so a missing name throws KeyNotFoundException.
        /// </summary>
        public IParameter FieldValue(string name)
        {
            return this[name];
        }

        public IEnumerable<string> Names { get { return Keys; } }
    }

    public class StringParameter : IStringParameter
    {
        public IParameter Parent { get; set; }

        public string Value { get; private set; }

        public StringParameter(string value)
        {
            Value = value;

        }

        /// <summary>
        /// Returns Value itself, which is null for a JSON null.
        /// </summary>
        public override string ToString()
        {
            return Value;
        }
    }
    
    public class CollectionParameter : List<IParameter>,ICollectionParameter 
    {
        public IParameter Parent { get; set; }
    }

    public class FunctionParameter : IFunctionParameter
    {

        private CallingFunction CallingFunction;

        public string Name { get { return _Name; } }

        private string _Name = string.Empty;

        /// <summary>
        /// A null finvoke leaves no delegate, and Invoke then returns an empty string.
        /// </summary>
        public FunctionParameter(string name, CallingFunction finvoke)
        {
            _Name = name;
            CallingFunction += finvoke;
        }

        public IParameter Parent { get; set; }

        /// <summary>
        /// Starts empty and is read at each Invoke.
        /// </summary>
        public IList<IParameter> Arg { get {return _Arg;} }
        private IList<IParameter> _Arg = new List<IParameter>();


        /// <summary>
        /// Converts each argument with ToString, which for a StringParameter is its Value, and
        /// passes them with the name to the delegate. For example, Name Sum with arguments "1" and
        /// "2" calls it with ("Sum", ["1", "2"]).
        /// </summary>
        public string Invoke()
        {
            if (CallingFunction!=null)
            {
            	string[] param = new string[_Arg.Count];
            	for (int i=0;i<_Arg.Count;i++) {
            		param[i]=_Arg[i].ToString();
            	}
            	return CallingFunction(_Name,param);	
            }   
            return string.Empty;
         }

    }
}

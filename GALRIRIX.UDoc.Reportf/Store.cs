/*
 * Builds the parameter tree that templates read: named string, object, collection and function
 * nodes under one root. The tree is filled from JSON text, from public members marked with the
 * Property attribute, or from a root passed in. Function providers are kept in FuntionsStore and
 * exposed as function nodes by name, and Print writes the tree to the console. The static methods
 * need no store: GenerateCHMhelp collects Property attributes into a nested list, and the JSON
 * methods turn marked members into values or into names with descriptions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Resources;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web.Script;
using System.Web.Script.Serialization;

namespace GALRIRIX.UDoc.Reportf
{
	public class Store : IStore
	{
		public IParameter Root {get{return _Root;}}
		
		public IList<IFunctions> FuntionsStore {get { return m_FuntionsStore;}}
		
		/// <summary>
		/// An ObjectParameter unless the IObjectParameter constructor supplies another root.
		/// </summary>
		private IObjectParameter _Root = new ObjectParameter();
		
		private IList<IFunctions> m_FuntionsStore = new List<IFunctions>();
		
		
		public Store()
		{
		}
		
		public Store (string json)
		{
			AddJson(json,_Root);
		}
		
		public Store (object o)
		{
			AddObject(o,_Root);
		}
		
		/// <summary>
		/// Uses the given tree as the root as it is; FuntionsStore starts empty.
		/// </summary>
		public Store(IObjectParameter op)
		{
			_Root=op;
		}
		
		public void Print()
		{
			Print(Root as IObjectParameter,string.Empty);
		}
		
		
		
		/// <summary>
		/// Prints each key with one more tab per level: string nodes show their value, object nodes
		/// and object items of collections recurse, string items show only their value, and
		/// function nodes are named. Any other kind of node is skipped.
		/// </summary>
		public void Print(IObjectParameter store,string prefix)
		{
			IParameter val;
			IStringParameter svalue;
			
			foreach (string key in store.Names)
			{
				val= store[key];
				
				if (val is StringParameter)
				{
					Console.WriteLine("{0}{1}: {2}, Parent: {3}", prefix, key, (val as StringParameter).Value, val.Parent);
					continue;
				}
				
				if (val is ObjectParameter)
				{
					Console.WriteLine("{0}{1}, Parent: {2}", prefix, key,val.Parent);
					Print(val as ObjectParameter,prefix+"\t");
					continue;
				}
				
				if (val is CollectionParameter)
				{
					foreach (IParameter item in (val as CollectionParameter))
					{
						svalue=item as IStringParameter;
						
						if (svalue!=null) {
							Console.WriteLine("{0} {1}, Parent: {2}", prefix,svalue.Value,item.Parent);
						}
						else {
						   Console.WriteLine("{0}{1}, Parent: {2}", prefix, key,val.Parent);
						   Print(item as ObjectParameter,prefix+"\t");
						}
					}
					continue;
				}
				
				if (val is IFunctionParameter)
				{
					Console.WriteLine("{0}{1} is Function, Parent: {2}", prefix, key,val.Parent);
					continue;
				}
			}
		}
		
		private void AddJsonString(IObjectParameter data, string key, string value)
		{
			data.Add(key,new StringParameter(value) {Parent = data});
		}
		
		/// <summary>
		/// The child object is parsed again from its JSON text into a new node whose Parent is
		/// data.
		/// </summary>
		private void AddJsonObject(IObjectParameter data, string key, string value)
		{
		   IObjectParameter tmp; 
		   data.Add(key,tmp=new ObjectParameter() {Parent = data});
		   AddJson(value,tmp);
		}
		
		private void AddJsonArray(IObjectParameter data, string key, JArray value)
		{
		   ICollectionParameter collection;
		   // Scalar array items become string parameters, with JSON null kept as a null value; any
		   // other item becomes an object parameter parsed from its own JSON text, or, for an inner
		   // array, holding that array under the same key.
		   data.Add(key,collection = new CollectionParameter() {Parent = data});
		   foreach (var item in value)
		   {
		   	 JValue jValue = item as JValue;
		   	 if (jValue!=null) {
		   	 	collection.Add(new StringParameter(jValue.Value == null ? null : jValue.Value.ToString()){Parent = collection});
		   	 }
		   	 else {
		   	 	IObjectParameter  tmp; 
		   	 	collection.Add(tmp=new ObjectParameter() {Parent = collection});
		   	 	// For example, {"m":[[1,2]]} gives m, a collection with one object node whose own
		   	 	// m is a collection of "1" and "2".
		   	 	if (item is JArray) AddJsonArray(tmp, key, item as JArray);
		        else AddJson(item.ToString(), tmp);
		   	 }
		   }
		}
		
		/// <summary>
		/// Expects a JSON object at the top level. JSON null becomes a string node with a null
		/// value. Value types and strings are stored with ToString, which formats numbers and dates
		/// in the current culture. JObject and JArray values recurse, and a value of any other type
		/// is skipped.
		/// </summary>
		private void AddJson(string json,IObjectParameter data)
		{
			var result = JsonConvert.DeserializeObject<IDictionary<object, object>>(json);
			
			foreach (var item in result)
			{
				if (item.Value == null)
				{
					AddJsonString(data, item.Key.ToString(), null);
					continue; 
				}
				
				Type type = item.Value.GetType();
				
				if ( type.IsValueType || type.IsAssignableFrom(typeof(string)))
				{
					AddJsonString(data, item.Key.ToString(), item.Value.ToString());
					continue;
				}
				
				if (type == typeof(JObject))
				{
					AddJsonObject(data, item.Key.ToString(), item.Value.ToString());
					continue;
				}
				
				if (type == typeof(JArray))
				{
					AddJsonArray(data, item.Key.ToString(), item.Value as JArray);
					continue;
				}

			}
			
		}
		
		public void AddJson(string json)
		{
			AddJson(json, _Root);
		}
		
		/// <summary>
		/// Reads public members, including inherited ones, that carry exactly one Property
		/// attribute, and adds each non-null value under the attribute's NameToReplace. Lists
		/// become collections of object nodes with each item mapped again, so items need marked
		/// members of their own. Strings and value types become string nodes, and any other object
		/// becomes a nested node.
		/// </summary>
		private void AddObject(object o,IObjectParameter data)
		{
			Type type=o.GetType();
			var properties=type.GetMembers();
			
			foreach (var item in properties)
			{
				object[] attribute= item.GetCustomAttributes(typeof(Property),true);
				if (attribute.Length!=1) continue;
				
				Property Property = attribute[0] as Property;
				
				object o2=null;
				
				if (item.MemberType==MemberTypes.Field) o2= (item as FieldInfo).GetValue(o); 
				else if (item.MemberType==MemberTypes.Property) o2= (item as PropertyInfo).GetValue(o,null);
				
				if (o2==null) continue;
				
				Type type2 = o2.GetType();

				
				if (typeof(IList).IsAssignableFrom(type2))
				{
					ICollectionParameter collection; 
					data.Add(Property.NameToReplace,collection=new CollectionParameter(){Parent=data});
					foreach (var item2 in o2 as ICollection)
					{
						IObjectParameter data2;
						collection.Add(data2=new ObjectParameter(){Parent=collection});
					    AddObject(item2, data2);	
					}
					continue;
				}
				
				if (typeof(IDictionary).IsAssignableFrom(type2))
				{
					IDictionary dictionary=o2 as IDictionary;
					
					if (dictionary!=null)
						foreach (var item3 in dictionary.Keys)
						{
							// Dictionary entries go onto data itself under their key text, not
							// under NameToReplace; on an ObjectParameter, a key that is already
							// there makes Add throw.
							data.Add(item3.ToString(), new StringParameter(dictionary[item3].ToString()){Parent=data});
						}
					
					continue;
				}
				
				if (type2==typeof(string) || typeof(ValueType).IsAssignableFrom(type2))
				{
					data.Add(Property.NameToReplace,new StringParameter(o2.ToString()){Parent=data});
					continue;
				}
				
				IObjectParameter data3; 
				data.Add(Property.NameToReplace, data3=new ObjectParameter(){Parent=data});
				AddObject(o2, data3);
			}
			
		}
		
		/// <summary>
		/// Registers an IFunctions object's functions on the root first, then maps its marked
		/// members onto the root.
		/// </summary>
		public void AddObject(object o)
		{
			if (typeof(IFunctions).IsAssignableFrom(o.GetType()))
			{
				AddFunctions(o as IFunctions);
			}
			AddObject(o, _Root);
		}
		
		/// <summary>
		/// Puts o under its own key on the root; its functions, if it has any, are registered on that
		/// node and not on the root.
		/// </summary>
		public void AddObject(string key, object o)
		{
			// The new node has no Parent and is placed on the root before it is filled; a key
			// already on an ObjectParameter root makes Add throw.
			ObjectParameter tmp = new ObjectParameter();
			_Root.Add(key,tmp);
			if (o is IFunctions) AddFunctions( o as IFunctions, tmp);
			AddObject(o, tmp);
		}
		
		/// <summary>
		/// The provider is added to FuntionsStore even when all its names already exist. A name
		/// already on data keeps its node, so the first registration of a name wins. Each
		/// FunctionParameter calls functions.Invoke with its name and arguments.
		/// </summary>
		private void AddFunctions(IFunctions functions, IObjectParameter data)
		{
			FuntionsStore.Add(functions);
			foreach (string name in functions.FunctionNames)
			{
				if (!data.ContainsKey(name))
					data.Add(name, new FunctionParameter(name,functions.Invoke));
			}
		}
		
		public void AddFunctions(IFunctions functions)
		{
			AddFunctions(functions, _Root);
		}
		
		/// <summary>
		/// Adds to the root unless both name and value are null or empty; the node gets no Parent.
		/// </summary>
		public void AddCustomParameter(string nameParameter, string value)
		{
           if (!string.IsNullOrEmpty(nameParameter) || !string.IsNullOrEmpty(value))
           {
           	_Root.Add(nameParameter, new StringParameter(value));
           }
		}
		
		/// <summary>
		/// Adds one entry to p, or to a new list when p is null, for each public member with
		/// exactly one Property attribute applied directly. Its type is the field, property or
		/// method return type. One-argument generic enumerables give a PropertyCollection whose
		/// Items hold the element type's entries, as for List&lt;Order&gt;. Other reference types
		/// except string give a PropertyCollection of their own members, and all other types add
		/// the attribute itself.
		/// </summary>
		public static IList<Property> GenerateCHMhelp(IList<Type> Types, IList<Property> p)
		{
			IList<Property> Properties = p ?? new List<Property>() ;
			
			foreach (Type type in Types)
			{
				foreach (var item in type.GetMembers()) 
				{
					 object[] attribute= item.GetCustomAttributes(typeof(Property),false);
					 if (attribute.Length!=1) continue;
					
					 Property Property = attribute[0] as Property;
				    
				     Type item2=null;
				     
				     if (item.MemberType==MemberTypes.Field) item2 = (item as FieldInfo).FieldType; 
				     else if (item.MemberType==MemberTypes.Property) item2 = (item as PropertyInfo).PropertyType;
				     else if (item.MemberType==MemberTypes.Method) item2 = (item as MethodInfo).ReturnType;
				     
				     if (item2==null) continue;
					
					 Property Property2=null;
					 
					 if (item2.IsGenericType && typeof(IEnumerable).IsAssignableFrom(item2)) 
					 {
					 	Type[] args = item2.GetGenericArguments();
					 	if (args.Length==1) 
					 	{
					 	   Property2=new PropertyCollection(Property);	
					 	   GenerateCHMhelp(new List<Type>(){args[0]},( Property2 as PropertyCollection).Items);
					 	}
					 }
					 else if (!item2.IsValueType && item2!=typeof(string))
					 {
					 	Property2=new PropertyCollection(Property);
            		    GenerateCHMhelp(new List<Type>(){item2},( Property2 as PropertyCollection).Items);
            		    
					 }
					 
					 if (Property2==null) Property2=Property;
					 Properties.Add(Property2);
				   
				}
			}
			
		    return Properties;
		}
        
		/// <summary>
		/// Serializes the values of o's marked members as one JSON object with
		/// JavaScriptSerializer.
		/// </summary>
		public static string GenerateJsonValue(object o)
		{
			Dictionary<string, object> data=new Dictionary<string, object>();
            
            PreparationOfDataForJsonValue(o,data);
            
            JavaScriptSerializer jss = new JavaScriptSerializer();

            return jss.Serialize(data);   
		}
		
		/// <summary>
		/// Follows the same member rules as AddObject but writes into dictionaries. Lists become
		/// arrays of objects, nested objects become nested dictionaries, and empty or whitespace
		/// strings become "". For list, scalar and object members the first value for a name wins.
		/// Dictionary entries use Add, so a key already in jsonData throws.
		/// </summary>
		public static void PreparationOfDataForJsonValue(object o,Dictionary<string,object> jsonData)
		{
			Type type=o.GetType();
			var properties=type.GetMembers();
			
			foreach (var item in properties)
			{
				object[] attribute= item.GetCustomAttributes(typeof(Property),true);
				if (attribute.Length!=1) continue;
				
				Property Property = attribute[0] as Property;
				
				object o2=null;
				
				if (item.MemberType==MemberTypes.Field) o2= (item as FieldInfo).GetValue(o); 
				else if (item.MemberType==MemberTypes.Property) o2= (item as PropertyInfo).GetValue(o,null);
				
				if (o2==null) continue;
				
				Type type2 = o2.GetType();

				
				
				
				if (typeof(IList).IsAssignableFrom(type2))
				{
					var list=new List<object>();
					
					foreach (object item2 in o2 as ICollection)
					{
					    var dictionary=  new Dictionary<string,object>();
					    
					    PreparationOfDataForJsonValue(item2,dictionary);  
					    
					    list.Add(dictionary);
					}
					
					if(!jsonData.ContainsKey(Property.NameToReplace))  jsonData.Add(Property.NameToReplace,list);
					continue;
				}
				
				if (typeof(IDictionary).IsAssignableFrom(type2))
				{
					IDictionary dictionary=o2 as IDictionary;
					if (dictionary!=null)
						foreach (object item3 in dictionary.Keys)
						{
							jsonData.Add(item3.ToString(),dictionary[item3].ToString());
						}
					
					continue;
				}
				
				if (type2==typeof(string) || typeof(ValueType).IsAssignableFrom(type2))
				{
					if(!jsonData.ContainsKey(Property.NameToReplace))
				    {
				       if (( o2 is string) && (string.IsNullOrEmpty(o2 as string) || (o2 as string).Trim().Length==0 ))
				       {
						 	jsonData.Add(Property.NameToReplace, string.Empty);  
						    continue;
				       }
					   jsonData.Add(Property.NameToReplace, o2);
				    }
				    continue;
				}
				
				var data3=new Dictionary<string,object>();
				
				// When the key is taken, data3 is still filled below but never attached.
				if(!jsonData.ContainsKey(Property.NameToReplace)) jsonData.Add(Property.NameToReplace,data3);
				
				PreparationOfDataForJsonValue(o2,data3);
			}
		}
		
		/// <summary>
		/// Describes o's marked members instead of giving their values: each gets its readable name
		/// and description, with nested members under Fields.
		/// </summary>
		public static string GenerateJsonSkeleton(object param)
		{
            Dictionary<string, object> data =  new Dictionary<string, object>();

            PreparationOfDataForJsonSkeleton(param, data);

            JavaScriptSerializer jss = new JavaScriptSerializer();
            return jss.Serialize(data);   
		}
		
		/// <summary>
		/// Members declared on o's own type are handled first, and members declared on a base type
		/// after them; each key goes in with Add, so a name repeated across the two groups throws.
		/// </summary>
		public static void PreparationOfDataForJsonSkeleton(object o, Dictionary<string, object> jsonData)
		{
			Type type = o.GetType();
			var properties = type.GetMembers();
			
			List<MemberInfo> overrideProperties = new List<MemberInfo>();
			
			foreach (var member in properties)
			{
				object[] attribute = member.GetCustomAttributes(typeof(Property), true);
				if (attribute.Length != 1) continue;
				
				Property Property = attribute[0] as Property;

				if (member.ReflectedType != member.DeclaringType)
				{
					overrideProperties.Add(member);
					continue;
				}
				RunPreparationOfData(member, jsonData, Property, o);
			}

			foreach (var member in overrideProperties)
			{
				object[] attributes = member.GetCustomAttributes(typeof(Property), true);
				Property Property = attributes[0] as Property;

				RunPreparationOfData(member, jsonData, Property, o);
			}
		}

		/// <summary>
		/// Picks the output for one member by its current value. For example, a string member with
		/// NameToReplace Client, ReadebleName "Client name" and About "Who pays" adds Client:
		/// {Name: "Client name", Description: "Who pays", Fields: ""}.
		/// </summary>
		private static void RunPreparationOfData(MemberInfo member, Dictionary<string, object> jsonData, Property property, object o)
		{
			object childrenObjInOwnObj = null;
			
			if (member.MemberType == MemberTypes.Field) childrenObjInOwnObj = (member as FieldInfo).GetValue(o); 
			else if (member.MemberType == MemberTypes.Property) childrenObjInOwnObj = (member as PropertyInfo).GetValue(o, null);

			Type typeChildrenObjInOwnObj;

			// A null value still yields a descriptor with an empty Fields, whatever the member's
			// declared type.
			if (childrenObjInOwnObj != null)
			{
				typeChildrenObjInOwnObj = childrenObjInOwnObj.GetType();
			}
			else
			{
				var childrenObj = new Dictionary<string, object>();
				jsonData.Add(property.NameToReplace, childrenObj);
				
				childrenObj.Add("Name", property.ReadebleName);
				childrenObj.Add("Description", property.About);
				childrenObj.Add("Fields", string.Empty);

				return;				
			}

			// A list gives a descriptor whose Fields is an array with one skeleton per current
			// item; an empty list gives an empty array.
			if (typeof(IList).IsAssignableFrom(typeChildrenObjInOwnObj))
			{
				var tableArray = new List<object>();
				var tableTypeObj = new Dictionary<string, object>();
				jsonData.Add(property.NameToReplace, tableTypeObj); 
				tableTypeObj.Add("Fields", tableArray);
				
				tableTypeObj.Add("Name", property.ReadebleName);
				tableTypeObj.Add("Description", property.About);
				
				foreach (object item2 in childrenObjInOwnObj as ICollection)
				{
					var dictionary = new Dictionary<string, object>();
					
					PreparationOfDataForJsonSkeleton(item2, dictionary);  
					
					tableArray.Add(dictionary);
				}
				return;
			}
			
			// Dictionary entries are copied onto jsonData with their raw values, not under the
			// member's name.
			if (typeof(IDictionary).IsAssignableFrom(typeChildrenObjInOwnObj))
			{
				IDictionary dictionary = childrenObjInOwnObj as IDictionary;
				if (dictionary != null)
					foreach (var item3 in dictionary.Keys)
					{
						jsonData.Add(item3.ToString(), dictionary[item3]);
					}

				return;
			}
			
			// Scalars get a descriptor, except for three reserved names: Value is left out, Name
			// copies the actual value as text, and Fields becomes an empty string.
			if (typeChildrenObjInOwnObj == typeof(string) || typeof(ValueType).IsAssignableFrom(typeChildrenObjInOwnObj))
			{
				if (property.NameToReplace == "Value"){

					return;  
				}

                if (property.NameToReplace == "Name")
                {
                    jsonData.Add(property.NameToReplace, childrenObjInOwnObj.ToString());
					return;
                }
				
				if (property.NameToReplace != "Fields")
				{
					var childrenObj = new Dictionary<string, string>();
					jsonData.Add(property.NameToReplace, childrenObj);
					
					childrenObj.Add("Name", property.ReadebleName);
					childrenObj.Add("Description", property.About);
					childrenObj.Add("Fields", string.Empty);

					return;
				}
				else
				{
					jsonData.Add(property.NameToReplace, string.Empty);
					return;
				}
			}
			
			// Any other object gets a descriptor whose Fields holds its own skeleton; a member
			// named Fields instead puts the nested members directly under that key, without Name
			// or Description.
			var ownjData = new Dictionary<string, object>();
			
			jsonData.Add(property.NameToReplace, ownjData);

			if (property.NameToReplace != "Fields")
			{
				ownjData.Add("Name", property.ReadebleName);
				ownjData.Add("Description", property.About);
				var childrenObj = new Dictionary<string, object>();
				ownjData.Add("Fields", childrenObj);

				PreparationOfDataForJsonSkeleton(childrenObjInOwnObj, childrenObj);
			}
			else
			{
				PreparationOfDataForJsonSkeleton(childrenObjInOwnObj, ownjData);
			}
		}
	}
}

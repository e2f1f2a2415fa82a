using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace XmlObjectMapping.CodeGen
{
    internal class PropertyGen : PropertyGenBase
    {
        protected bool _isObservable;

        public PropertyGen(XObject xobject)
            : base(xobject)
        { }

        // When it is a <property>, and you know whether to give setters the OnPropertyChanged functionality
        public PropertyGen(XObject xobject, bool isObservable) : this(xobject)
        {
            // Only this constructor sets the flag; the one-argument constructor leaves it false,
            // so its setters never raise notifications.
            _isObservable = isObservable;
        }

        /// <summary>
        /// Takes whatever string the user has provided for the accessors, and parses it to provide
        /// sufficient information that the code gen can do is job.
        /// </summary>
        protected override void ParseAccessorsString(string s)
        {
            // If the user has provided an empty string, then the defaults apply, and we don't have to do anything
            if (s == string.Empty)
            {
                HasSet = HasGet = true;
                if(Modifier == "public")
                {
                    HasPublicGet = HasPublicSet = true;
                }
               // Only an exactly empty string means defaults; a string of spaces goes on to the
               // split, where ParserHelper may find no words.
               return;
            }

            // Split it along the commas
            string[] sarr = s.Split(new char[] { ',' });
            
            // modifier, get, modifier, set, in that order
            string[] parts = new string[4];

            // Each comma-separated piece sets only its own get or set slots, so a later duplicate
            // of "get" or "set" overwrites an earlier one.
            foreach(string si in sarr)
            {
                ParserHelper(si, parts);
            }
            
            HasGet = !string.IsNullOrEmpty(parts[1]); // parts[1] will be for "get"
            GetModifier = parts[0];
            //start the check off with HasGet, because we don't want to do the other checks unless it has a get()
            HasPublicGet = Modifier == "public" && HasGet &&(string.IsNullOrEmpty(GetModifier) || GetModifier == "public");

            HasSet = !string.IsNullOrEmpty(parts[3]); // part[3] will be for "set"
            SetModifier = parts[2];
            //start the check off with HasSet, because we don't want to do the other checks unless it has a set()
            HasPublicSet = Modifier == "public" && HasSet && (string.IsNullOrEmpty(SetModifier) || SetModifier == "public");
            
        }

        /// <summary>
        /// Acts as a helper function for ParseAccessorsString() -> uses s. to assign a value to parts, 
        /// which is the array provided by ParseAccessorsString()
        /// </summary>
        /// <param name="s"></param>
        /// <param name="parts"></param>
        private static void ParserHelper(string s, string[] parts)
        {
            //trim the get/set, and then determine if it's a get/set
            string[] arrString = s.Split(new[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);

            // A piece with one word, or more than two, leaves the modifier null, which the callers
            // treat like no modifier.
            string modifier = null;
            //We only want one modifier per s
            if (arrString.Length == 2)
            {
                modifier = arrString[0].Trim();
            }

            // The last word decides get or set, so "protected internal get" keeps "get" but loses
            // the modifier, as only a two-word piece keeps one.
            string setOrGet = arrString[arrString.Length - 1].Trim();

            //if it's "get"
            if (setOrGet == "get")
            {
                parts[0] = modifier;
                parts[1] = setOrGet;
            }

            //If it's "set"
            else if (setOrGet == "set")
            {
                parts[2] = modifier;
                parts[3] = setOrGet;
            }

        }

        protected override bool UseAdapter()
        {
            return base.UseAdapter();
        }

        protected override string DetermineAdapterType()
        {
            XElement xelement;
            string adapterType = null;


            // if it's an attribute, easy
            if (_xobject is XAttribute)
            {
                adapterType = "AttributeAdapter";
            }

            else
            {
                xelement = _xobject as XElement;
                // lists and dictionaries are easy, too
                // The old version just used "IList" and "IDictionary". It was decided
                // that it would be beter to have the user use exactly the kind of
                // list he wants in the property. Howver, they can always use the generic ones
                // if they really want.
                if (InternalUtils.MetaProperty(xelement, "Type", "").StartsWith("IList"))
                {
                    adapterType = "ListAdapter";
                }
                else if (InternalUtils.MetaProperty(xelement, "Type", "").StartsWith("IDictionary"))
                {
                    adapterType = "DictionaryAdapter";
                }
                else
                {
                    // An explicit XOMAdapterType wins over the guesses below; any value other than
                    // the two short names is used verbatim as the adapter type name.
                    string typeSpec = InternalUtils.MetaProperty(xelement, "XOMAdapterType");
                    if (typeSpec != null)
                    {
                        switch (typeSpec)
                        {
                            case "ElementAttribute":
                                adapterType = "ElementAttributeAdapter";
                                break;
                            case "XOMObject":
                                adapterType = "XOMObjectAdapter";
                                break;
                            default:
                                adapterType = typeSpec;
                                break;
                        }
                    }
                    // If the children don't have a .Prop namespace, then it's probably an object
                    else if (xelement.Elements().Where(c => c.Name.Namespace != InternalUtils.GenNS).Count() > 0)
                    {
                        adapterType = "XOMObjectAdapter";
                    }
                    // if it's an element with a Value, then it's an element attr
                    else if (xelement.Attribute("Value") != null)
                    {
                        adapterType = "ElementAttributeAdapter";
                    }
                    else
                    {
                        // Reached when no rule matches, so code generation fails for this property
                        // instead of emitting an unknown adapter.
                        throw new System.Exception("Could not find the IXOMAdapter type for element named " + xelement.Name);
                    }
                }
            }

            return adapterType;
        }


        public override string GetMemberFieldDeclaration()
        {
            return string.Format("private {0} {1};", _fieldTypeString, _fieldName);
        }

        public override IList<string> GetConstructorStatements()
        {
            IList<string> statements = new List<string>();
            // different constructors for different collections
            // we want to see if there are any defaults
            if (_isCollectionProperty)
            {
                List<string> defs = new List<string>();
                // Defaults are read only from a child named "{PropertyName}.DefaultValues" in the
                // generator namespace; only the first such child is used.
                XElement dvnode = ((XElement)_xobject).Elements().Where(e => e.Name == InternalUtils.GenNS + PropertyName + ".DefaultValues").FirstOrDefault();
                // If there are no defaults, then we can just leave it empty
                if (dvnode != null)
                {
                    foreach (XElement dvi in dvnode.Elements())
                    {
                        // The XML text goes into a verbatim C# string literal below, with its quotes
                        // doubled.
                        defs.Add(dvi.ToString());
                    }
                }
                // The collection field must be created before the AddValueAsXml calls, which run
                // on it.
                statements.Add(string.Format("{0} = new {1}(\"{2}\");", _fieldName, _fieldTypeString, XSourceName));
                foreach (string defi in defs)
                {
                    statements.Add(string.Format("{0}.AddValueAsXml(@\"{1}\");", _fieldName, defi.Replace("\"", "\"\"")));
                }
            }
            else
            {
                string def = InternalUtils.MetaProperty(_xobject, "DefaultValue");
                if (def != null)
                {
                    // The default text goes into a verbatim C# string literal, with its quotes doubled.
                    statements.Add(string.Format("{0} = new {1}(\"{2}\", @\"{3}\");", _fieldName, _fieldTypeString, XSourceName, def.Replace("\"", "\"\"")));
                }
                else
                {
                    statements.Add(string.Format("{0} = new {1}(\"{2}\");", _fieldName, _fieldTypeString, XSourceName));
                }
            }
            // Every field is registered in _properties whatever its kind, after it has been
            // created.
            statements.Add(string.Format("_properties.Add({0});", _fieldName));
            return statements;
        }
        public override IList<string> GetGetStatements()
        {
            List<string> statements = new List<string>();
            // if there is no get, then leaving it empty is fine
            if (HasGet)
            {
                // get are easy
                if (_isCollectionProperty)
                {
                    // Trim drops the leading space when GetModifier is null or empty, giving "get
                    // { ... }".
                    statements.Add(string.Format("{0} get {{ return {1}.Collection; }}", GetModifier, _fieldName).Trim());
                }
                else
                {
                    statements.Add(string.Format("{0} get {{ return {1}.Value; }}", GetModifier, _fieldName).Trim());
                }
            }
            return statements;
        }

        public override IList<string> GetSetStatements()
        {
            List<string> statements = new List<string>();
            if (HasSet)
            {
                // if there is a set and it is not observable
                if(!_isObservable)
                {
                    statements.Add(string.Format("{0} set {{ {1}.Value = value; }}", SetModifier, _fieldName).Trim());
                }
                // If the programmer wants to raise the PropertyChanged events, we have to make
                // addtional checks, and raise the events as necessary
                else
                {
                    statements.Add(string.Format("{0} set", SetModifier).Trim());
                    statements.Add("{");
                    // The change event fires only when the value differs; this uses != on the
                    // field's value type, so reference types compare by reference unless the
                    // operator is overloaded.
                    statements.Add(string.Format("    if ({0}.Value != value)", _fieldName));
                    statements.Add("    {");
                    statements.Add(string.Format("        {0}.Value = value;", _fieldName));
                    statements.Add(string.Format("        NotifyPropertyChanged(\"{0}\");", PropertyName));
                    statements.Add("    }");
                    statements.Add("}");
                }
            }
            return statements;
        }
    }
}

using System;
using System.Xml.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using System.Text;

namespace XmlObjectMapping.TreeSettings
{
   /// <summary>
   /// Base class for XOM Builder generated TreeSettings
   /// 
   /// This class provides functionality that is common to all settings.
   /// </summary>
   public class TreeSettingsNode : GeneratedXOMObjectBase, INotifyPropertyChanged, INotifySettingChangedEx, INotifySettingChanged, ITreeSettingsNode
   {
      /// <summary>
      /// Keyed by XML source name and filled by generated constructors. CopyFrom walks these keys,
      /// so source and target must hold the same ones.
      /// </summary>
      protected IDictionary<String, ITreeSettingsNode> _children;

      #region INotifyPropertyChanged

      public event PropertyChangedEventHandler PropertyChanged;

      protected void NotifyPropertyChanged(String propertyName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      #endregion

      #region Protected methods, to be used by derived classes

      #region event INotifySettingChanged.SettingChanged

      /// <summary>
      /// Event used to notify external listeners of changes to values deep inside the settings tree.
      /// </summary>
      public event SettingChangedEventHandler SettingChanged;

      /// <summary>
      /// Notifies listeners of changes to values deep inside the settings tree.
      /// 
      /// For example:
      ///    foo.bar.baz.foobar = "hey" ->
      ///      NotifySettingChanged("baz.foobar")  -> (baz is a leaf property)
      ///      NotifySettingChanged("foo.baz.foobar") -> (foo is the *parent* branch)  
      ///      NotifySettingChanged("foo.bar.foo.baz")     -|  
      ///      ...                                         |-> (we keep going all the way to the root)
      ///      NotifySettingChanged("root.foo.bar.foo.baz")-|
      ///      
      /// Also, sets the IsTreeModified property to true.
      ///
      /// </summary>
      /// <param name="pathToLeaf"></param>
      protected void NotifySettingChanged(String pathToLeaf)
      {
         // Set before listeners run, so a handler already sees the flag as true. Nothing in this
         // class ever clears it.
         IsTreeModified = true;
         if (SettingChanged != null)
            SettingChanged(this, pathToLeaf);
      }
      #endregion

      #region event INotifySettingChangedEx.SettingChangedEventArgs

      public event EventHandler<SettingChangedEventArgs> SettingChangedEx;

      protected void NotifySettingChangedEx(ITreeSettingsNode leafNode, String pathToLeaf, Object oldValue, Object newValue)
      {
         IsTreeModified = true;
         if (SettingChangedEx != null)
         {
            SettingChangedEx(this, new SettingChangedEventArgs(leafNode, pathToLeaf, oldValue, newValue));
         }
      }

      #endregion
      #endregion

      /// <summary>
      /// Path is fixed here. A root named "Root" gets "Root", and its child "Ui" gets "Root.Ui".
      /// Changing Parent later does not recompute it.
      /// </summary>
      public TreeSettingsNode(TreeSettingsNode parent, String name)
      {
         Parent = parent;
         Name = name;
         // Prepend the parent's path to form our path
         Path = Name;
         if (Parent != null)
            Path = Parent.Path + "." + Path;
         _children = new Dictionary<String, ITreeSettingsNode>();
        
      }

      /// <summary>
      /// Every branch listens for changes to its own properties and notifies listeners and/or 
      /// escalate up the tree.
      /// </summary>
      protected void leaf_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         // Notify derived listeners
         NotifyPropertyChanged(e.PropertyName);
         // Notify externals of an individual change to a leaf
         NotifySettingChanged(e.PropertyName);
         // Plain PropertyChangedEventArgs raise only SettingChanged. The Ex event needs old and
         // new values, which only the Ex args carry.
         PropertyChangedEventArgsEx exEventArgs = e as PropertyChangedEventArgsEx;
         if (exEventArgs != null)
            NotifySettingChangedEx(sender as ITreeSettingsNode, e.PropertyName, exEventArgs.OldValue, exEventArgs.NewValue);
         {
            // Each ancestor gets the path with one more name in front, never the root's own name.
            // For leaf Width in branch Ui under Root, Ui reports "Width" and Root reports
            // "Ui.Width". Every node passed also gets IsTreeModified set.
            var node = this;               // Start here, initially
            string pathToLeaf = e.PropertyName;
            while (node.Parent != null)    // Find the root
            {
               pathToLeaf = node.Name + "." + pathToLeaf; // Prepend the node name to the path (going up the root)
               node.Parent.NotifySettingChanged(pathToLeaf); // Now tell the parent about it, along with the child name
               if (exEventArgs != null)
                  node.Parent.NotifySettingChangedEx(sender as ITreeSettingsNode, pathToLeaf, exEventArgs.OldValue, exEventArgs.NewValue);
               node = node.Parent;           // Move up a level
            }
         }
      }

      #region public Properties

      public TreeSettingsNode Parent { get; protected set; }

      /// <summary>
      /// Full path starting from the root, all the way to me.
      /// For example, the "foo" branch might have a path ".Dir1.Dir2".
      /// An "fooint" property (with the default prefix) might have a Path "Dir1.Dir2.SettingsNode.fooint"
      /// </summary>
      public String Path { get; protected set; }

      public String Name { get; protected set; }

      public Boolean IsTreeModified { get; protected set; }

      #endregion

      #region ITreeSettingsNode interface implementation

      IDictionary<String, ITreeSettingsNode> ITreeSettingsNode.Children => _children;

      void ITreeSettingsNode.CopyFrom(ITreeSettingsNode other)
      {
         if (other == null)
            throw new ArgumentNullException();
         // other may be this type or a subtype. Any other type is rejected before a value is
         // copied.
         if (!GetType().IsAssignableFrom(other.GetType()))
            throw new WrongTypeException(GetType(), other.GetType());
         // We want to copy property values only.
         // Ignore name because it is suppose to be the same
         foreach (String key in _children.Keys)
         {
            // Recurses per child key of this node. other must hold every such key, or the
            // dictionary lookup throws.
            _children[key].CopyFrom(other.Children[key]);
         }
      }

      ITreeSettingsNode ITreeSettingsNode.Clone()
      {
         // The clone has no parent, so its Path is just Name. This relies on New being overridden:
         // the base version has no children, so nothing would be copied.
         var newNode = New(null, Name);
         ((ITreeSettingsNode)newNode).CopyFrom(this);
         return newNode;
      }
      #endregion

      /// <summary>
      /// Generated branches should override this.
      /// Returns a blank TreeSettingsNode with the same structure as its "copycat" branch.
      /// </summary>
      /// <param name="name"></param>
      /// <returns></returns>
      protected virtual TreeSettingsNode New(TreeSettingsNode parent, String name)
      {
         return new TreeSettingsNode(parent, name);
      }

      #region Public Utility Methods

      protected static void SaveXDocToFile(XDocument xdoc, String fullPath)
      {
         var writerSettings = new XmlWriterSettings();
         writerSettings.Indent = true;
         writerSettings.CloseOutput = true;
         writerSettings.IndentChars = "    "; // Four spaces
         // Files are written as UTF-16 with four-space indentation.
         writerSettings.Encoding = Encoding.Unicode;
         XmlWriter writer = XmlWriter.Create(fullPath, writerSettings);
         xdoc.Save(writer);
         writer.Close();
      }

      public virtual void SaveToFile(String fullPath)
      {
         XDocument xdoc = new XDocument();
         // Replaces the file's content with this node's element as the document root, so saving a
         // branch writes a file rooted at that branch.
         xdoc.Add(ToXElement());
         SaveXDocToFile(xdoc, fullPath);
      }

      #endregion
   }
}

// Stand-in for the DevExpress editor registry (see DevExpress.csproj).
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors.Drawing;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors.Registrator
{
    public class EditorRegistrationInfo
    {
        public static EditorRegistrationInfo Default { get; } = new EditorRegistrationInfo();

        /// <summary>
        /// Starts empty here, so CreateProperties falls back to new T() until a name is registered,
        /// while DevExpress fills its default registry with its own editors.
        /// </summary>
        public EditorClassInfoCollection Editors { get; } = new EditorClassInfoCollection();

        /// <summary>
        /// The repository item registered under the editor's name, or a T when none is.
        /// </summary>
        internal T CreateProperties<T>(string editorTypeName, Control owner) where T : RepositoryItem, new()
        {
            var info = Editors[editorTypeName];
            var item = info == null ? new T() : (T)Activator.CreateInstance(info.PropertiesType);
            item.OwnerEdit = owner;
            return item;
        }
    }

    /// <summary>
    /// Registered editors, found by name; registering a name again replaces its entry.
    /// </summary>
    public class EditorClassInfoCollection : Collection<EditorClassInfo>
    {
        public EditorClassInfo this[string name] => this.FirstOrDefault(x => x.Name == name);

        protected override void InsertItem(int index, EditorClassInfo item)
        {
            var old = this[item.Name];
            if (old != null && IndexOf(old) < index)
                index--;
            Remove(old);
            base.InsertItem(index, item);
        }
    }

    public class EditorClassInfo
    {
        public EditorClassInfo(string name, Type editorType, Type propertiesType, Type viewInfoType,
            ButtonEditPainter painter, bool designTimeVisible, Image image)
        {
            Name = name;
            EditorType = editorType;
            PropertiesType = propertiesType;
            ViewInfoType = viewInfoType;
            Painter = painter;
            DesignTimeVisible = designTimeVisible;
            Image = image;
        }

        public string Name { get; }
        public Type EditorType { get; }
        public Type PropertiesType { get; }
        public Type ViewInfoType { get; }
        public ButtonEditPainter Painter { get; }
        public bool DesignTimeVisible { get; }
        public Image Image { get; }
    }

    /// <summary>
    /// Names the static method that registers a repository item class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class UserRepositoryItemAttribute : Attribute
    {
        public UserRepositoryItemAttribute(string registerUserItemMethod)
        {
            RegisterUserItemMethod = registerUserItemMethod;
        }

        public string RegisterUserItemMethod { get; }
    }
}

using System;
using System.Collections.Generic;
using SharpDepend.Storage;
using SoundEngine3.Debug;

namespace ValraVo.Preference
{
    /// <summary>
    /// Base for one named preference group. Its Name is the key of its node in the preferences
    /// file, so the name must stay the same between saving and loading.
    /// </summary>
    public abstract class BasePreferenceObject
    {
        private List<IPreferenceValueEdit> mTabs;

        public string Name
        {
            get;
            private set;
        }

        public IValraVoApplication Application
        {
            get;
            private set;
        }

        /// <summary>
        /// Called while saving all preferences.
        /// </summary>
        public abstract void OnSavePreference(CustomNode node);
        /// <summary>
        /// Called while loading all preferences.
        /// </summary>
        public abstract void OnLoadPreference(CustomNode node);
        /// <summary>
        /// Called when create preferences control.
        /// </summary>
        protected abstract IPreferencePreview OnPreviewCreate();
        /// <summary>
        /// Called when unload preferences control.
        /// </summary>
        protected abstract void OnPreviewDisposed();
        /// <summary>
        /// Called when create preferences control.
        /// </summary>
        protected abstract void OnEditCreate(List<IPreferenceValueEdit> tabs);
        /// <summary>
        /// Called when unload preferences control.
        /// </summary>
        protected abstract void OnEditDisposed(List<IPreferenceValueEdit> tabs);

        public BasePreferenceObject(string name, IValraVoApplication application)
        {
            mTabs = new List<IPreferenceValueEdit>();
            Name = name;
            Application = application;
        }

        /// <summary>
        /// Gets the preference control.
        /// </summary>
        /// <returns>The preference control.</returns>
        public IPreferencePreview GetPreferencePreviewControl()
        {
            return OnPreviewCreate();
        }

        /// <summary>
        /// Gets the preference control.
        /// </summary>
        /// <returns>The preference control.</returns>
        public List<IPreferenceValueEdit> GetPreferenceEditControl()
        {
            // The same list instance is cleared and refilled on every call. Repeated calls do not
            // pile up tabs, but a list returned earlier changes along with it.
            mTabs.Clear();
            OnEditCreate(mTabs);
            return mTabs;
        }

        /// <summary>
        /// Saves the preferences.
        /// </summary>
        public void SavePreference(CustomNode preferencesNode)
        {
            if (preferencesNode == null)
            {
                throw new ArgumentNullException("preferencesNode");
            }

            // The node is created with the preferences node as its parent and named after this
            // preference. LoadPreference finds it again through Get(Name).
            CustomNode node = new CustomNode(preferencesNode);
            node.Name = Name;

            OnSavePreference(node);
        }

        /// <summary>
        /// Loads the preferences.
        /// </summary>
        public void LoadPreference(CustomNode preferencesNode)
        {
            if (preferencesNode == null)
            {
                throw new ArgumentNullException("preferencesNode");
            }

            CustomNode node = preferencesNode.Get(Name);

            // A missing node, for example a preference added after the file was written or an
            // empty file, gets a fresh empty node. OnLoadPreference therefore always receives a
            // non-null node and must treat absent values as defaults.
            if (node == null)
            {
                Log.Debug(this, "Couln'd find preference node for '" + Name + "' New node for it will be created");
                node = new CustomNode(preferencesNode);
                node.Name = Name;
            }

            OnLoadPreference(node);
        }

        /// <summary>
        /// Unloads the edit and preview controls.
        /// </summary>
        public void Unload()
        {
            // Edit controls are disposed before the preview control.
            OnEditDisposed(mTabs);
            OnPreviewDisposed();
        }

        /// <summary>
        /// Displays original string representation for this instance.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}

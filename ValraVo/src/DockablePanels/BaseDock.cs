using System;

namespace ValraVo.DockablePanels
{
    /// <summary>
    /// Represents a dockable panel, in which you can dock anywhere in the software.
    /// </summary>
    public abstract class BaseDock
    {
		
		public abstract string Image
		{
			get;
		}
		
		public string Name
		{
			get;
			protected set;
		}
		
		public IValraVoApplication RaltaToApplication
		{
			get;
			private set;
		}
		
		object mContent;
		
		/// <summary>
		/// A subclass sets this once, and a second non-null set throws. Assigning null first still
		/// leaves it open to be set later.
		/// </summary>
		public object Content
		{
			get
			{
				return mContent;
			}
			protected set
			{
				if(mContent != null)
				{
					throw new PrireNexHostException("Can only set Content once.");
				}
				
				mContent = value;
			}
		}
		
		public object DockingManager
		{
			get;
			private set;
		}

        /// <param name="core"> The core application. </param>
		public BaseDock(IValraVoApplication core, object dockingManager)
		{
			if(core == null)
				throw new ArgumentNullException("core");

			if(dockingManager == null)
				throw new ArgumentNullException("dockingManager");			
			
			RaltaToApplication = core;
			DockingManager = dockingManager;
		}
		
		
		/// <summary>
		/// Throws if Content is not of type T.
		/// </summary>
		public T GetContent<T>()
		{
			return (T)Content;
		}
		
		
		public T GetDockingManager<T>()
		{
			return (T)DockingManager;
		}
		
		/// <summary>
		/// Show the dock. Same as ShowDock(false)
		/// </summary>
		
		public void ShowDock()
		{
			ShowDock(false);
		}
		
		/// <summary>
		/// Called when the dock is shown.
		/// </summary>
		
		public abstract void ShowDock(bool popup);
		
		/// <summary>
		/// Called when the manager is waiting for any initialization to be done.
		/// This method is very important because this will tell when the language is set, or when something visual should be initialized.
		/// </summary>
		
		public abstract void Initialize();
		
		public virtual void OnFocus()
		{
		}
		
		public virtual void OnUnfocus()
		{
		}
		
        /// <param name="parameter"> This depends on which dock you are opening. Use a cast if you need a specific parameter. </param>
		public virtual void InitializeFromRuntime(object parameter)
		{
		}
		
		/// <returns> True if InitializeFromRuntime has been called. False otherwise. </returns>
		public virtual bool IsInitializedFromRuntime()
		{
			throw new NotSupportedException("InitializeFromRuntime and this methid must be overriden by a subclass.");
		}
    }
}

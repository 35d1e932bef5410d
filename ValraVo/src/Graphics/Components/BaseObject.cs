/*
 * Base class for every object in the GUI tree. Each object keeps position, scale and rotation, and
 * turns them into parent-relative or percentage-based actual and real coordinates. It registers
 * its name in its manager's name map and in a static registry of all objects, and it exposes Name,
 * TagName, Position, Rotation, Scale and Visible through the DefinedProperties system. Children
 * sit either in Components or in integral Parts. Touch input flows down from the front-most child
 * to the back through MouseDown, MouseMove and MouseUp. Remove unregisters the object, detaches it
 * from its parent and removes its whole subtree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValraVo.Graphics.EntityProperties;
using ZD = SoundEngine3.Debug;
using RaltaTo.Core.Utils;
using SharpDepend.Datatypes;
using SharpDepend;
using ValraVo.Graphics.GUI;
using ValraVo.Touch.Events;

namespace ValraVo.Graphics.Components
{
    public abstract class BaseObject
    {
        /// <summary>
        /// Name generator shared by all instances across every manager. The Name setter adds and
        /// removes names in it, so it mirrors the names that objects currently hold.
        /// </summary>
        static RaltaTo.Core.Utils.UniqueNameCorrector mUniqueNameCorrector = new UniqueNameCorrector();
        /// <summary>
        /// Counter shared by all types for generated names. It starts at -1 so the first
        /// pre-increment yields 0. Because it is shared, a Panel0 followed by a new Button gives
        /// Button1, not Button0.
        /// </summary>
        static int s_idNext = -1;
        /// <summary>
        /// Stays empty for parts; non-parts get a generated name in the constructor.
        /// </summary>
        private string _name = string.Empty;
        /// <summary>
        /// Incremented in the constructor and decremented in the finalizer, so it counts instances
        /// the garbage collector has not yet finalized, including removed ones.
        /// </summary>
        static public uint RealInstances = 0;

        /// <summary>
        /// Set only through Parent, which also keeps the has-parent bit in m_bitpacketBools in
        /// step.
        /// </summary>
        private BaseObject m_Parent;

        public string TagName = string.Empty;

        /// <summary>
        /// Public fields holding scale (Width, Height, Deph), position and rotation. Writing them
        /// directly skips the change events that the Set methods raise.
        /// </summary>
        public Vector3 GetScale;
        public Vector3 GetPosition;
        public Vector3 GetRotation;
        public abstract void OnFocusing();

        public abstract void OnUnfocusing();

        public abstract void Update();

        /// <summary>
        /// Created lazily by Events. While it is null, every event-raising path below does nothing,
        /// so objects nobody subscribed to pay no event cost.
        /// </summary>
        private BaseObjectEvents mEvents;

        /// <summary>
        /// Ordinary children. The end of the list is the front: AddComponent appends, MoveToFront
        /// moves an item to the end, and touch handling walks from the end first.
        /// </summary>
        protected GlobalLockedList<BaseObject> Components = new GlobalLockedList<BaseObject>();
        /// <summary>
        /// Integral children, added with AddPart. Find, Find with a property, FindByTag,
        /// GetComponentsByProperty, ResetEntityProperties, PreRender and Copy skip them, while
        /// FindAll, FindAny, FindPart, the touch methods and Remove include them.
        /// </summary>
        protected GlobalLockedList<BaseObject> Parts = new GlobalLockedList<BaseObject>();

        /// <summary>
        /// Per-pointer pressed state keyed by touch id. An id is added as false the first time any
        /// mouse method sees it. MouseDown sets it true, and MouseMove forwards only while it is
        /// true.
        /// </summary>
        Dictionary<int, bool> MousePressed = new Dictionary<int, bool>(0);
        /// <summary>
        /// Static registry of every constructed object until Remove takes it out, shared across all
        /// managers.
        /// </summary>
        public static GlobalLockedList<BaseObject> AllBaseObjects = new GlobalLockedList<BaseObject>();

        /// <summary>
        /// Static, so one subscription hears clicks from every object in every manager. It fires
        /// from MouseDown only for touchable objects whose OnMouseDown returned true.
        /// </summary>
        public static event EventOnClick OnPanelClicked;

 

        /// <summary>
        /// Looks up a component type by its short type name in DefinedComponents and constructs it
        /// with Activator, passing param as constructor arguments. The loop does not stop at the
        /// first hit, so if two registered types share a name, the last one enumerated is built.
        /// With no match, it logs an error and returns null.
        /// </summary>
        public static BaseObject Create(string type, params object[] param)
        {
            BaseObject obj = null;


            foreach (var v in DefinedComponents.AllComponents)
            {
                for (int i = 0; i < v.Value.Count; i++)
                {
                    if (v.Value[i].Name.Equals(type))
                    {
                        // The arguments must match a constructor of the found type, or Activator
                        // throws instead of returning null.
                        obj = (BaseObject)Activator.CreateInstance(v.Value[i], param);
                    }
                }
            }

            if (obj == null)
            {
                ZD.Log.Error(null, "Could not BaseObject.Create() BaseObject of '" + type + "'. It did not exist.");
            }

            return obj;
        }

        /// <summary>
        /// Renaming keeps EngineCore.AllBaseObjectsMapped and the shared name corrector in step.
        /// The old key and name are dropped and the new ones added, so Find-by-name through the map
        /// sees the new name immediately.
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                // With auto-renaming on, a name that is already mapped is replaced by whatever the
                // corrector proposes before the collision check below.
                if (AutoRenameNames && EngineCore.AllBaseObjectsMapped.ContainsKey(value))
                {
                    value = mUniqueNameCorrector.GetUniqueName(value);
                }


                // Re-assigning an object its own current name passes this check, because the
                // mapped object is this one.
                if (EngineCore.AllBaseObjectsMapped.ContainsKey(value) && EngineCore.AllBaseObjectsMapped[value] != this)
                {
                    throw new Exception("That name you try to name it belongs to another BaseComponent.");
                }

                // Takes this branch when the current name is registered to this object. The
                // constructor relies on it: it first maps the empty name to the new object, so
                // assigning the generated name here removes the empty key and adds the real one.
                if (EngineCore.AllBaseObjectsMapped.ContainsKey(_name) && EngineCore.AllBaseObjectsMapped[_name] == this)
                {
                    EngineCore.AllBaseObjectsMapped.Remove(_name);
                    mUniqueNameCorrector.RemoveName(_name);
                    EngineCore.AllBaseObjectsMapped.Add(value, this);
                    mUniqueNameCorrector.AddName(value);
                    _name = value;
                }
                else
                {
                    // Reached when the old name is not mapped to this object, for example a part
                    // that gets a name later. Dictionary.Add throws if value is already a key,
                    // though the check above only lets that happen when the key maps to this
                    // object.
                    EngineCore.AllBaseObjectsMapped.Add(value, this);
                    mUniqueNameCorrector.AddName(value);
                    _name = value;
                }
            }
        }

        /// <summary>
        /// Static, so switching it affects naming in every manager at once. Off by default, so
        /// duplicate names throw.
        /// </summary>
        static bool mAutoRenameNames = false;

        public static bool AutoRenameNames
        {
            get { return mAutoRenameNames; }
            set { mAutoRenameNames = value; }
        }



        /// <summary>
        /// Builds a name from the runtime type name plus the shared counter and keeps incrementing
        /// until the manager's map has no such key. For example, if Label3 is taken when the
        /// counter reaches 3, it tries Label4 and so on.
        /// </summary>
        string GetUniqName()
        {
            string name = GetType().Name + (++s_idNext).ToString();

            while (EngineCore.AllBaseObjectsMapped.ContainsKey(name))
            {
                name = GetType().Name + (++s_idNext).ToString();
            }


            return name;
        }

        /// <summary>
        /// Gets or sets the Parent BaseObject of this BaseObject.
        /// </summary>
        /// 
        public BaseObject Parent
        {
            get
            {
                return m_Parent;
            }
            // Internal so that only this assembly can reparent. AddComponent, AddPart, Detach,
            // RemoveComponent, RemovePart and Copy are the shown callers.
            internal set
            {
                m_Parent = value;
                if (m_Parent == null)
                {
                    m_hasParent = false;
                }
                else
                {
                    m_hasParent = true;
                }
            }
        }

        /// <summary>
        /// Gets the actual dimension of this BaseObject
        /// </summary>
        public Vector4 ActualDimension
        {
            get
            {
                // Combines the percentage-resolved ActualX, ActualY, ActualWidth and ActualHeight
                // into X, Y, W, H.
                return new Vector4(ActualX, ActualY, ActualWidth, ActualHeight);
            }
        }

        /// <summary>
        /// Gets the actual XYWH of the WorldPosition.
        /// </summary>
        public Vector4 ActualWorldPosition
        {
            get
            {
                // Only X and Y accumulate up the chain; W and H stay this object's actual size. It
                // tests Parent directly rather than m_hasParent, so SetIgnoredParent does not stop
                // the offset from being added.
                Vector4 worldPos = ActualDimension;
                if (this.Parent != null)
                {
                    // Recursive, so a child at actual X 10 in a parent at world X 50, itself in a
                    // root at 20, gets world X 80.
                    worldPos.X += this.Parent.ActualWorldPosition.X;
                    worldPos.Y += this.Parent.ActualWorldPosition.Y;
                }
                return worldPos;
            }
        }

        /// <summary>
        /// If true, the panel is always only touchable via children so the same textbox can't be clicked at both inside and outside events.
        /// </summary>
        public bool AlwaysOnlyChildrenTouchable
        {
            get;
            set;
        }


        /// <summary>
        /// X, Y and Z are views onto GetPosition, so the setters do not raise position events; use
        /// SetPosition for that.
        /// </summary>
        public double X
        {
            get
            {
                return GetPosition.X;
            }
            set
            {
                GetPosition.X = value;
            }
        }

        public double Y
        {
            get
            {
                return GetPosition.Y;
            }
            set
            {
                GetPosition.Y = value;
            }
        }

        public double Z
        {
            get
            {
                return GetPosition.Z;
            }
            set
            {
                GetPosition.Z = value;
            }
        }


        /// <summary>
        /// Width, Height and Deph map to GetScale X, Y and Z. They are virtual, so derived types
        /// may store size elsewhere, and SetScale goes through these overrides.
        /// </summary>
        public virtual double Width
        {
            get
            {
                return GetScale.X;
            }
            set
            {
                GetScale.X = value;
            }
        }

        public virtual double Height
        {
            get
            {
                return GetScale.Y;
            }
            set
            {
                GetScale.Y = value;
            }
        }

        public virtual double Deph
        {
            get
            {
                return GetScale.Z;
            }
            set
            {
                GetScale.Z = value;
            }
        }

        /// <summary>
        /// In percentage mode with an active parent, X is a percentage of the parent's actual
        /// width. For example, a parent 400 wide and X 25 give 0.01 * 400 * 25 = 100. Otherwise, or
        /// when the parent is ignored, X is returned as is.
        /// </summary>
        public double ActualX
        {
            get
            {
                if (DimensionInProcent && m_hasParent == true)
                {
                    return (Parent.ActualWidth * 0.01) * X;
                }

                return X;
            }
        }

        public double ActualY
        {
            get
            {
                // Same as ActualX, but scaled by the parent's actual height.
                if (DimensionInProcent && m_hasParent == true) return (Parent.ActualHeight * 0.01f) * Y;

                return Y;
            }
        }


        public double ActualWidth
        {
            get
            {
                // With a parent 400 wide and Width 50 in percentage mode, this gives 200. Because
                // the parent's value is itself actual, percentages nest down the tree.
                if (DimensionInProcent && m_hasParent == true) return (Parent.ActualWidth * 0.01) * Width;

                return Width;
            }
        }

        public double ActualHeight
        {
            get
            {
                if (DimensionInProcent && m_hasParent == true) return (Parent.ActualHeight * 0.01) * Height;

                return Height;
            }
        }


        /// <summary>
        /// Unlike ActualX, this is an absolute coordinate: the parent's RealX plus this object's
        /// offset. In percentage mode with a parent at RealX 100 and RealWidth 200, X 10 gives 100
        /// + 200 * 0.01 * 10 = 120. Without percentage mode it gives 100 + X.
        /// </summary>
        public double RealX
        {
            get
            {
                double realX = 0;
                double parX = 0;
                double parW = 0;


                // The has-parent test includes SetIgnoredParent, so an ignored parent makes this
                // object compute as if it were the root.
                if (m_hasParent == true)
                {
                    parX = Parent.RealX;
                    parW = Parent.RealWidth;
                }
                else
                {
                    parX = X;
                    parW = Width;
                }

                if (DimensionInProcent == true)
                {
                    realX = parX + parW * 0.01f * X;
                }
                else
                {
                    // Root objects in pixel mode return their own X, since parX was set to X
                    // above.
                    return (m_hasParent == true) ? parX + X : parX;
                }

                return realX;
            }
        }

        /// <summary>
        /// Vertical counterpart of RealX, using the parent's RealY and RealHeight.
        /// </summary>
        public double RealY
        {
            get
            {
                double realY = 0;
                double parY = 0;
                double parH = 0;


                if (m_hasParent == true)
                {
                    parY = Parent.RealY;
                    parH = Parent.RealHeight;
                }
                else
                {
                    parY = Y;
                    parH = Height;
                }

                if (DimensionInProcent == true)
                {
                    realY = parY + parH * 0.01f * Y;
                }
                else
                {
                    return (m_hasParent == true) ? parY + Y : parY;
                }

                return realY;
            }
        }

        /// <summary>
        /// In percentage mode this scales by the parent's RealWidth, which nests recursively to the
        /// root's plain Width.
        /// </summary>
        public double RealWidth
        {
            get
            {
                if (DimensionInProcent && m_hasParent == true) return Parent.RealWidth * 0.01f * Width;

                return Width;
            }
        }

        public double RealHeight
        {
            get
            {
                if (DimensionInProcent && m_hasParent == true) return Parent.RealHeight * 0.01 * Height;

                return Height;
            }
        }

        public object Tag { get; set; }

        /// <summary>
        /// Gets all available events.
        /// </summary>
        public BaseObjectEvents Events
        {
            // Accessing this creates the events object, so subscribing through it is what switches
            // on the event calls guarded by mEvents checks elsewhere.
            get
            {
                if (mEvents == null)
                    mEvents = new BaseObjectEvents();

                return mEvents;
            }
        }


        /// <summary>
        /// An ignored parent stays assigned but makes m_hasParent read false. The percentage and
        /// Real calculations then treat this object as a root, while Parent, FindParent and Remove
        /// still use the real parent.
        /// </summary>
        public void SetIgnoredParent(bool ignored)
        {
            m_ignoredParent = ignored;
        }

        /// <summary>
        /// Bit 128 of the flag byte, combined with the ignore switch. Parent's setter writes the
        /// bit; SetIgnoredParent only affects the read.
        /// </summary>
        private bool m_hasParent
        {
            get
            {
                return (m_bitpacketBools & 128 /* 10000000 */) == 128 && m_ignoredParent == false;
            }
            set
            {
                if (value == true)
                {
                    m_bitpacketBools |= 128 /* 10000000 */;
                }
                else
                {
                    m_bitpacketBools &= unchecked((byte)~128) /* 10000000 */;
                }
            }
        }


        /// <summary>
        /// Bit 64, set once by Remove so that a second call logs a warning instead of unregistering
        /// again.
        /// </summary>
        private bool m_hasBeenRemoved
        {
            get
            {
                return (m_bitpacketBools & 64 /* 1000000 */) == 64 /* 1000000 */;
            }
            set
            {
                if (value == true)
                {
                    m_bitpacketBools |= 64 /* 1000000 */;
                }
                else
                {
                    m_bitpacketBools &= unchecked((byte)~64) /* 1000000 */;
                }
            }
        }




        /// <summary>
        /// Flag byte behind the bool properties: 128 has-parent, 64 removed, 32 Visible, 16
        /// GuiVisible, 8 DimensionInProcent, 4 Editable, 2 Touchable, 1 IsPart. It starts at zero,
        /// so every flag begins false until the constructor sets IsPart, Visible and GuiVisible.
        /// </summary>
        private byte m_bitpacketBools;
        /// <summary>
        /// Gets or sets if the BaseObject is visible
        /// </summary>
        public bool Visible
        {
            get
            {
                return (m_bitpacketBools & 32 /* 100000 */) == 32 /* 100000 */;
            }
            set
            {
                if (value == true)
                {
                    m_bitpacketBools |= 32 /* 100000 */;
                }
                else
                {
                    m_bitpacketBools &= unchecked((byte)~32) /* 100000 */;
                }
            }
        }

        /// <summary>
        /// Gets or sets if this BaseObject should be visible no matter if the BaseGui is visible or not. If it is false it will not render on GUI even if it is Visible.
        /// </summary>
        public bool GuiVisible
        {
            get
            {
                return (m_bitpacketBools & 16 /* 10000 */) == 16 /* 10000 */;
            }
            set
            {
                if (value == true)
                {
                    m_bitpacketBools |= 16 /* 10000 */;
                }
                else
                {
                    m_bitpacketBools &= unchecked((byte)~16) /* 10000 */;
                }
            }
        }

        /// <summary>
        /// Gets or sets if the BaseObject's dimension should be in Procent.
        /// </summary>
        public bool DimensionInProcent
        {
            get
            {
                return (m_bitpacketBools & 8 /* 1000 */) == 8 /* 1000 */;
            }
            set
            {
                if (value == true)
                {
                    m_bitpacketBools |= 8 /* 1000 */;
                }
                else
                {
                    m_bitpacketBools &= unchecked((byte)~8) /* 1000 */;
                }
            }
        }


        /// <summary>
        /// Gets or sets if the text can be edited. For the Scene Editor.
        /// </summary>
        public bool Editable
        {
            get
            {
                return (m_bitpacketBools & 4 /* 100 */) == 4 /* 100 */;
            }
            set
            {
                if (value == true)
                {
                    m_bitpacketBools |= 4 /* 100 */;
                }
                else
                {
                    m_bitpacketBools &= unchecked((byte)~4) /* 100 */;
                }
            }
        }


        /// <summary>
        /// Gets or sets if the BaseObject can be touched or not. If false, the BaseObject will be a part of the parent.
        /// </summary>
        public bool Touchable
        {
            get
            {
                return (m_bitpacketBools & 2 /* 10 */) == 2 /* 10 */;
            }
            set
            {
                if (value == true)
                {
                    m_bitpacketBools |= 2 /* 10 */;
                }
                else
                {
                    m_bitpacketBools &= unchecked((byte)~2) /* 10 */;
                }
            }
        }


        /// <summary>
        /// Gets or sets if this object is an integral part and should be added to Parts instead of Components.
        /// </summary>
        public bool IsPart
        {
            get
            {
                return (m_bitpacketBools & 1 /* 1 */) == 1 /* 1 */;
            }
            set
            {
                if (value == true)
                {
                    m_bitpacketBools |= 1;
                }
                else
                {
                    m_bitpacketBools &= unchecked((byte)~1);
                }
            }
        }


        private bool m_ignoredParent;
        public BasicGuiManager EngineCore { get; set; }
        /// <summary>
        /// Assigned nowhere in this class.
        /// </summary>
        string RemovedFrom;

        /// <summary>
        /// Creates a component by type and adds it to the engine core.
        /// </summary>
        /// <param name="engineCore"></param>
        public BaseObject(BasicGuiManager engineCore)
            : this(engineCore, true)
        {

        }


        /// <summary>
        /// Order matters: IsPart is set first. A non-part is mapped under its still-empty name and
        /// then renamed, which lets the Name setter swap the empty key for the generated one. Parts
        /// skip the name map entirely and are made untouchable. The virtual LoadEntityProperties
        /// and LoadEvents run last, from this base constructor, so overrides run before any derived
        /// constructor body.
        /// </summary>
        public BaseObject(BasicGuiManager engineCore, bool isPart)
        {
            EngineCore = engineCore;
            RealInstances++;

            IsPart = isPart;

            if (isPart == false)
            {
                EngineCore.AllBaseObjectsMapped.Add(Name, this);
            }
            AllBaseObjects.Add(this);

            if (isPart == false)
            {
                Name = GetUniqName();
            }
            else
            {
                Touchable = false;
            }
            Visible = true;
            GuiVisible = true;
            LoadEntityProperties();
            LoadEvents();
        }


        /// <summary>
        /// Keeps RealInstances in step when the garbage collector finalizes an instance; Remove
        /// does not touch the counter.
        /// </summary>
        ~BaseObject()
        {
            RealInstances--;
        }

        /// <summary>
        /// Method to override when defining properties
        /// </summary>
        public virtual void LoadEntityProperties()
        {
            // Empty, because it will be overridden.
        }

        /// <summary>
        /// Copies all properties from BaseObject via reflection.
        /// </summary>
        /// <param name="fromThisBaseObject">The BaseObject you want to copy the properties from.</param>
        public void CopyPropertiesFrom(BaseObject fromThisBaseObject)
        {
            // Walks every property defined for the source object, copies only those marked
            // copiable, and skips null values so they do not overwrite this object's own values.
            // The isDefault flag returned by GetProperty is ignored here.
            string[] props = DefinedProperties.GetAllPropertyDefinisions(fromThisBaseObject);
            foreach (var v in props)
            {
                if (EntityProperty.PropertyIsCopiable(v))
                {
                    bool def = false;
                    object res = DefinedProperties.GetProperty(fromThisBaseObject, v, ref def);
                    if (res != null)
                    {
                        DefinedProperties.SetProperty(this, v, res);
                    }
                }
            }
        }

        /// <summary>
        /// Method to override when defining events
        /// </summary>
        public virtual void LoadEvents()
        {
            // Empty, because it will be overridden.
        }

        /// <summary>
        /// Setter and getter targets for the registered Position property. The boxed value must be
        /// a Vector3, or the cast throws InvalidCastException. Rotation and Scale below follow the
        /// same pattern.
        /// </summary>
        public void callback_position(ref object position)
        {
            SetPosition((Vector3)position);
        }
        public object request_position()
        {
            return GetPosition;
        }

        public void callback_rotation(ref object rotation)
        {
            SetRotation((Vector3)rotation);
        }
        public object request_rotation()
        {
            return GetRotation;
        }

        public void callback_scale(ref object scale)
        {
            SetScale((Vector3)scale);
        }
        public object request_scale()
        {
            return GetScale;
        }

        public const string PropertyName = "Name";
        public const string PropertyTagName = "TagName";
        public const string PropertyPosition = "Position";
        public const string PropertyRotation = "Rotation";
        public const string PropertyScale = "Scale";
        public const string PropertyVisible = "Visible";
        /// <summary>
        /// Runs once before the type is first used and registers the shared property and event
        /// definitions for every BaseObject. Position, Rotation and Scale use Vector3 text
        /// conversion, and Visible uses boolean conversion.
        /// </summary>
        static BaseObject()
        {
            // Property "Name"
            DefinedProperties.AddProperty(PropertyName, new EntityString<BaseObject>(BaseObject_Set_Name, BaseObject_Get_Name));

            // Property "TagName"
            DefinedProperties.AddProperty(PropertyTagName, new EntityString<BaseObject>(BaseObject_Set_TagName, BaseObject_Get_TagName));


            // Property "Position"
            DefinedProperties.AddProperty(typeof(BaseObject), PropertyPosition,
                               new EventOnPropertySet(BaseObject_Set_Position),
                               new EventOnPropertyGet(BaseObject_Get_Position),
                               new EventOnPropertyToString(EntityVector3.ToString),
                               new EventOnPropertyParse(EntityVector3.Parse));


            // Property "Rotation"
            DefinedProperties.AddProperty(typeof(BaseObject), PropertyRotation,
                                new EventOnPropertySet(BaseObject_Set_Rotation),
                                new EventOnPropertyGet(BaseObject_Get_Rotation),
                                new EventOnPropertyToString(EntityVector3.ToString),
                                new EventOnPropertyParse(EntityVector3.Parse));


            // Property "Scale"
            DefinedProperties.AddProperty(typeof(BaseObject), PropertyScale,
                                new EventOnPropertySet(BaseObject_Set_Scale),
                                new EventOnPropertyGet(BaseObject_Get_Scale),
                                new EventOnPropertyToString(EntityVector3.ToString),
                                new EventOnPropertyParse(EntityVector3.Parse));


            // Property "Visible"
            DefinedProperties.AddProperty(typeof(BaseObject), PropertyVisible,
                                new EventOnPropertySet(BaseObject_Set_Visible),
                                new EventOnPropertyGet(BaseObject_Get_Visible),
                                new EventOnPropertyToString(EntityBoolean.ToString),
                                new EventOnPropertyParse(EntityBoolean.Parse));


            // Event "Toggle visible"
            DefinedEvents.AddEventInput(typeof(BaseObject), "Toggle visible", new EventOnEventRun(BaseObject_Event_ToggleVisible));
        }

        /// <summary>
        /// Toggles visible for this object
        /// </summary>
        /// <param name="obj"></param>
        static void BaseObject_Event_ToggleVisible(BaseObject obj)
        {
            obj.ToggleVisible();
        }
        /// <summary>
        /// Static adapters handed to DefinedProperties. Each forwards to the instance member, so
        /// property writes go through Name's validation and the Set methods' events.
        /// </summary>
        static void BaseObject_Set_Name(BaseObject obj, string value)
        {
            obj.Name = value;
        }
        static string BaseObject_Get_Name(BaseObject obj)
        {
            return obj.Name;
        }
        static void BaseObject_Set_TagName(BaseObject obj, string value)
        {
            obj.TagName = value;
        }
        static string BaseObject_Get_TagName(BaseObject obj)
        {
            return obj.TagName;
        }
        static void BaseObject_Set_Position(BaseObject obj, object value)
        {
            obj.callback_position(ref value);
        }
        static object BaseObject_Get_Position(BaseObject obj)
        {
            return obj.request_position();
        }
        static void BaseObject_Set_Rotation(BaseObject obj, object value)
        {
            obj.callback_rotation(ref value);
        }
        static object BaseObject_Get_Rotation(BaseObject obj)
        {
            return obj.request_rotation();
        }
        static void BaseObject_Set_Scale(BaseObject obj, object value)
        {
            obj.callback_scale(ref value);
        }
        static object BaseObject_Get_Scale(BaseObject obj)
        {
            return obj.request_scale();
        }
        static void BaseObject_Set_Visible(BaseObject obj, object value)
        {
            obj.setVisible(ref value);
        }
        static object BaseObject_Get_Visible(BaseObject obj)
        {
            return obj.getVisible();
        }
        /// <summary>
        /// Expects a boxed bool; any other type makes the cast throw.
        /// </summary>
        public void setVisible(ref object visible)
        {
            Visible = (bool)visible;
        }
        public object getVisible()
        {
            return Visible;
        }

        /// <summary>
        /// Sets the position of this BaseObject in world coordinates.
        /// </summary>
        /// <param name="position"></param>
        public virtual void SetPosition(Vector3 position)
        {
            X = position.X;
            Y = position.Y;
            Z = position.Z;

            if (mEvents != null)
            {
                mEvents.RunOnPositionChanged();
            }
        }

        /// <summary>
        /// Sets the position of this BaseObject in world coordinates.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public virtual void SetPosition(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;

            if (mEvents != null)
            {
                mEvents.RunOnPositionChanged();
            }
        }

        /// <summary>
        /// Sets the scale.
        /// </summary>
        /// <param name="scale"></param>
        public virtual void SetScale(Vector3 scale)
        {
            Width = scale.X;
            Height = scale.Y;
            Deph = scale.Z;
            
            if (mEvents != null)
            {
                mEvents.RunOnScaleChanged();
            }
        }

        /// <summary>
        /// Sets the scale.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public virtual void SetScale(float x, float y, float z)
        {
            Width = x;
            Height = y;
            Deph = z;

            if (mEvents != null)
            {
                mEvents.RunOnScaleChanged();
            }
        }

        /// <summary>
        /// Sets the rotation of this BaseObject.
        /// </summary>
        /// <param name="rotation"></param>
        public virtual void SetRotation(Vector3 rotation)
        {
            GetRotation = rotation;

            if (mEvents != null)
            {
                mEvents.RunOnRotationChanged();
            }
        }

        /// <summary>
        /// Sets the rotation of this BaseObject.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public virtual void SetRotation(float x, float y, float z)
        {
            GetRotation.X = x;
            GetRotation.Y = y;
            GetRotation.Z = z;

            if (mEvents != null)
            {
                mEvents.RunOnRotationChanged();
            }
        }

        /// <summary>
        /// Adds to the rotation of this BaseObject.
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        public virtual void AddRotation(float x, float y, float z)
        {
            GetRotation.X += x;
            GetRotation.Y += y;
            GetRotation.Z += z;

            if (mEvents != null)
            {
                mEvents.RunOnRotationChanged();
            }
        }

        /// <summary>
        /// Toggles visible true/false for this BaseObject.
        /// </summary>
        private void ToggleVisible()
        {
            Visible = !Visible;
        }

        public void SetAllPropertiesAsOriginal()
        {
            SetAllPropertiesAsOriginal(false);
        }

        /// <summary>
        /// Records each current property value as the default through
        /// DefinedProperties.SavePropertyDefault. With componentsToo it recurses into all
        /// components, and their components, but never into Parts.
        /// </summary>
        public void SetAllPropertiesAsOriginal(bool componentsToo)
        {
            if (componentsToo == true)
            {
                string[] props = DefinedProperties.GetAllPropertyDefinisions(this);
                foreach (var v in props)
                {
                    DefinedProperties.SavePropertyDefault(this, v);
                }

                List<BaseObject> components = GetComponents();
                for (int i = 0; i < components.Count; i++)
                {
                    components[i].SetAllPropertiesAsOriginal(true);
                }
            }
            else
            {
                string[] props = DefinedProperties.GetAllPropertyDefinisions(this);
                foreach (var v in props)
                {
                    DefinedProperties.SavePropertyDefault(this, v);
                }
            }
        }


        /// <summary>
        /// Records only the named property's current value as its default.
        /// </summary>
        public void SetPropertiesAsOriginal(string propertyName)
        {
            DefinedProperties.SavePropertyDefault(this, propertyName);
        }

        /// <summary>
        /// Runs event if it exists in the current context.
        /// </summary>
        /// <param name="outputName"></param>
        public void Trigger(string outputName)
        {
            DefinedEvents.Trigger(this, outputName);
        }

        /// <summary>
        /// Runs an event if it exists in the current context.
        /// </summary>
        /// <param name="outputName"></param>
        /// <param name="parameters"></param>
        public void Trigger(string outputName, object parameters)
        {
            DefinedEvents.Trigger(this, outputName, parameters);
        }

        /// <summary>
        /// Adds a BaseObject at front to the list of components in this BaseObject
        /// </summary>
        /// <param name="component"></param>
        public virtual void AddComponent(BaseObject component)
        {
            if (component.Parent != null)
            {
                throw new Exception("This component has already a parent.");
            }

            component.Parent = this;
            Components.Add(component);
        }


        /// <summary>
        /// Removes a specified BaseObject from the list of components in this BaseObject
        /// </summary>
        /// <param name="component"></param>
        public virtual void RemoveComponent(BaseObject component)
        {
            component.Remove();

            component.Parent = null;
            Components.Remove(component);
        }

        /// <summary>
        /// Gets a reference to all components
        /// </summary>
        /// <returns></returns>
        public virtual GlobalLockedList<BaseObject> GetComponents()
        {
            return Components;
        }

        /// <summary>
        /// Walks backwards because each child's Remove deletes itself from this same list. Clear
        /// then empties anything that was not removed that way.
        /// </summary>
        public virtual void ClearComponents()
        {
            List<BaseObject> components = GetComponents();
            for (int i = components.Count - 1; i >= 0; i--)
            {
                components[i].Remove();
            }

            components.Clear();
        }

        /// <summary>
        /// Moves the component to the end of the list, the front for touch handling. Unlike
        /// MoveToFront, it throws if the component is not present.
        /// </summary>
        public virtual void MoveComponentToFront(BaseObject component)
        {
            if (Components.Contains(component))
            {
                Components.Remove(component);
                Components.Add(component); // Adding it to the top.
            }
            else
            {
                throw new Exception("Can not move '" + component.Name + "' to Front. BaseObject doensent exist in list.");
            }
        }

        /// <summary>
        /// Adds a BaseObject to the list of parts in this BaseObject
        /// </summary>
        /// <param name="part"></param>
        public virtual void AddPart(BaseObject part)
        {
            if (part.Parent != null)
            {
                ZD.Log.Error(this, "Could not add part, already added to a parent.");

                throw new Exception("Could not add part, already added to a parent.");
            }

            part.Parent = this;
            Parts.Add(part);
        }

        /// <summary>
        /// Removes a specified BaseObject from the list of parts in this BaseObject
        /// </summary>
        /// <param name="part"></param>
        public virtual void RemovePart(BaseObject part)
        {
            part.Remove();

            part.Parent = null;
            Parts.Remove(part);
        }

        /// <summary>
        /// Gets a reference to all parts
        /// </summary>
        /// <returns></returns>
        public virtual GlobalLockedList<BaseObject> GetParts()
        {
            return Parts;
        }

        public void MovePartToFront(BaseObject part)
        {
            List<BaseObject> parts = GetParts();


            if (parts.Contains(part))
            {
                parts.Remove(part);
                parts.Add(part); // Adding it to the top.
            }
            else
            {
                throw new Exception("Can not move '" + part.Name + "' to Front. BaseObject doensent exist in list.");
            }
        }

        /// <summary>
        /// Clears each part's children before removing the part itself, walking backwards because
        /// each Remove changes this list.
        /// </summary>
        public virtual void ClearParts()
        {
            for (int i = Parts.Count - 1; i >= 0; i--)
            {
                Parts[i].ClearComponents();
                Parts[i].ClearParts();
                Parts[i].Remove();
            }

            Parts.Clear();
        }

        /// <summary>
        /// If this BaseObject has a parent, the parent will remove it in the list of its children and this object will be able to be moved
        /// to an another BaseObject.
        /// </summary>
        public void Detach()
        {
            if (Parent != null)
            {
                Parent.Components.Remove(this);
                Parent.Parts.Remove(this);
                Parent = null;
            }
        }

        /// <summary>
        /// Looks to see if a specified BaseObject exists as a super parent somewhere upwards in the BaseObject hierarchy.
        /// </summary>
        /// <param name="findMe"></param>
        /// <returns></returns>
        public virtual bool FindParent(BaseObject findMe)
        {
            if (Parent == findMe) return true;
            if (Parent == null) return false;
            return Parent.FindParent(findMe);
        }

        /// <summary>
        /// Looks to see if a specified BaseObject exists as a super parent somewhere upwards in the BaseObject hierarchy.
        /// </summary>
        /// <param name="findMe"></param>
        /// <returns></returns>
        public virtual bool FindParentThrothComponents(BaseObject findMe, ref int deph)
        {
            if (findMe == this) return true;
            if (Parent != null && Parent.Components.Contains(this) == false) return false; // If the part/comp of a parent doesent exist anymore.
            deph++;
            if (Parent == findMe) return true;
            if (Parent == null) return false;
            return Parent.FindParentThrothComponents(findMe, ref deph);
        }


        /// <summary>
        /// Gets a list of BaseObjects that has a specified named property.
        /// </summary>
        /// <param name="propertyName">The name of the property to search for.</param>
        /// <returns>List of BaseObjects containing the named property. Filter made by the componentsHolder that this BaseObject belongs to.</returns>
        public List<BaseObject> GetComponentsByProperty(string propertyName)
        {
            List<BaseObject> result = new List<BaseObject>();
            GetComponentsByProperty(propertyName, result);
            return result;
        }

        /// <summary>
        /// Get components by property.
        /// </summary>
        /// <param name="propertyName">The name of the property to search for.</param>
        /// <param name="output">The result.</param>
        void GetComponentsByProperty(string propertyName, List<BaseObject> output)
        {
            foreach (var v in GetComponents())
            {
                // IsComplete is the filter for whether the object has the property; parts and
                // their subtrees are never visited.
                if (v.GetProperty(propertyName).IsComplete())
                {
                    output.Add(v);
                }

                v.GetComponentsByProperty(propertyName, output);
            }
        }


        /// <summary>
        /// Sets the value of a named property
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="value"></param>
        public void SetProperty(string propertyName, string value)
        {
            if (value.Length == 0) return;
            if (value[0] == '#') return;

            // Sets the property value if not null
            if (!(value.Length > 3 && value[0] == 'N' && value[1] == 'U' && value[2] == 'L' && value[3] == 'L'))
            {
                DefinedProperties.SetProperty(this, propertyName, value);
            }
        }

        /// <summary>
        /// True if the backup isDefault property in DefinedProperties says it is default.
        /// </summary>
        /// <param name="propertyName"></param>
        public EntityProperty GetProperty(string propertyName)
        {
            bool outdef = false;
            return new EntityProperty(this, propertyName, DefinedProperties.GetProperty(this, propertyName, ref outdef), outdef);
        }


        /// <summary>
        /// Resets each defined property through DefinedProperties, then does the same recursively
        /// for components, but not for parts.
        /// </summary>
        public void ResetEntityProperties()
        {


            string[] props = DefinedProperties.GetAllPropertyDefinisions(this);
            for (int i = 0; i < props.Length; i++)
            {
                DefinedProperties.Reset(this, props[i]);
            }


            for (int i = 0; i < Components.Count; i++)
            {
                Components[i].ResetEntityProperties();
            }
        }

        /// <summary>
        /// Runs only once per object. It unregisters from the global list and from the name map
        /// under its current name, unlinks from the parent (Components is checked before Parts),
        /// then removes children from the end, since each child's Remove deletes itself from these
        /// lists. OnRemoving and the removed event fire after the subtree is gone. Parent itself is
        /// left assigned.
        /// </summary>
        public void Remove()
        {
            if (m_hasBeenRemoved == false)
            {
                m_hasBeenRemoved = true;

                AllBaseObjects.Remove(this);
                EngineCore.AllBaseObjectsMapped.Remove(Name);


                if (Parent != null)
                {
                    if (Parent.Components.Contains(this))
                    {
                        Parent.Components.Remove(this);
                    }
                    else if (Parent.Parts.Contains(this))
                    {
                        Parent.Parts.Remove(this);
                    }
                }

                List<BaseObject> comps = GetComponents();
                for (int i = comps.Count - 1; i > -1; i--)
                {
                    comps[i].Remove();
                }

                for (int i = Parts.Count - 1; i > -1; i--)
                {
                    Parts[i].Remove();
                }

                OnRemoving();

                if (mEvents != null)
                    mEvents.RunOnRemoved(this);
            }
            else
            {
                SharpDepend.Log.Warning(this, "This BaseObject has already been removed via Remove() method. Check the code.");
            }

        }

        /// <summary>
        /// Hook called by Remove after all children are removed and before the removed event.
        /// </summary>
        public virtual void OnRemoving()
        {

        }

        /// <summary>
        /// Hit test used by MouseDown and OnMouseDown. It returns false here, so a derived type
        /// must override it for the object to be touched directly.
        /// </summary>
        public virtual bool IsMouseOver(double x, double y, int id)
        {
            return false;
        }

        public bool CanceledOngoingTouchingForChildren
        {
            get
            {
                return mCanceledOngoingTouchingForChildren;
            }
            // Pushes the value down through every component and part recursively. MouseDown resets
            // only the object's own field to false.
            set
            {
                mCanceledOngoingTouchingForChildren = value;
                foreach (var v in GetComponents())
                {
                    v.CanceledOngoingTouchingForChildren = value;
                }
                foreach (var v in GetParts())
                {
                    v.CanceledOngoingTouchingForChildren = value;
                }
            }
        }

        bool mCanceledOngoingTouchingForChildren;
        /// <summary>
        /// Returns true when the press is claimed, which stops the caller from offering it to
        /// further siblings. Hidden objects claim nothing and their children are never asked.
        /// Children are tried from the front (end of list), components before parts. The object
        /// itself handles the press only after no child claimed it.
        /// </summary>
        public virtual bool MouseDown(double x, double y, int id)
        {
            mCanceledOngoingTouchingForChildren = false;

            if (Visible)
            {

                // Registers the pointer id so that MouseMove and MouseUp can index the dictionary
                // without a missing key.
                if (MousePressed.ContainsKey(id) == false)
                {
                    MousePressed.Add(id, false);
                }


                // A normal object gives up as soon as the point misses it, skipping its whole
                // subtree.
                if (AlwaysOnlyChildrenTouchable == false)
                {
                    if (IsMouseOver(x, y, id) == false)
                        return false; // If this object isn't touched, exit immediatly to prevent calculations.
                }


                // Set before the child dispatch and kept even if a child claims the press, so this
                // object still receives moves for this pointer.
                MousePressed[id] = true;

                if (mEvents != null)
                {
                    // A handler returning true here claims the press before any child sees it.
                    if (mEvents.RunOnMousePressing2(this, x, y, id)) return true;
                }

                for (int i = Components.Count - 1; i > -1; i--)
                {
                    if (Components[i].MouseDown(x, y, id)) return true; // Exit if the MouseDown has returned true. Do not break execution for other panels outside this panel.
                }

                for (int i = Parts.Count - 1; i > -1; i--)
                {
                    if (Parts[i].MouseDown(x, y, id)) return true;
                }

                if (mEvents != null)
                {
                    mEvents.RunOnMousePressedOnFirstPanel(this, x, y, id);
                }


                bool result = OnMouseDown(x, y, id);

                // An object that is not touchable can still report a hit upward through result,
                // but it raises no click, no pressing event and no focus.
                if (result == true && Touchable == true)
                {
                    if (OnPanelClicked != null)
                        OnPanelClicked(this, x, y, id);

                    if (mEvents != null)
                        mEvents.RunOnMousePressing(this, x, y, id);

                    OnFocusing();
                }

                // With AlwaysOnlyChildrenTouchable, even a hit here returns false, so only a child
                // can claim the press.
                return result && AlwaysOnlyChildrenTouchable == false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Default hit rule: touchable and under the point. It stays false unless IsMouseOver is
        /// overridden.
        /// </summary>
        public virtual bool OnMouseDown(double x, double y, int id)
        {
            return Touchable && IsMouseOver(x, y, id);
        }
        /// <summary>
        /// Moves reach only objects pressed by this pointer id: the moving event, then every
        /// component and part (each applies its own pressed check), then OnMouseMove. No child can
        /// stop the others from receiving the move.
        /// </summary>
        public virtual void MouseMove(double x, double y, int id)
        {
            if (Visible)
            {

                if (MousePressed.ContainsKey(id) == false)
                {
                    MousePressed.Add(id, false);
                }

                if (MousePressed[id])
                {
                    if (mEvents != null)
                    {
                        mEvents.RunOnMouseMoving(this, x, y, id);
                    }
                }

                if (MousePressed[id] == true)
                {
                    for (int i = Components.Count - 1; i > -1; i--)
                    {
                        Components[i].MouseMove(x, y, id);
                    }

                    for (int i = Parts.Count - 1; i > -1; i--)
                    {
                        Parts[i].MouseMove(x, y, id);
                    }

                    OnMouseMove(x, y, id);
                }
            }
        }
        public virtual void OnMouseMove(double x, double y, int id)
        {

        }
        /// <summary>
        /// Fires the unpressing event only if this id was pressed here, then clears the flag and
        /// forwards the release to all parts and then all components, so every object that saw the
        /// press gets its release. OnMouseUp runs on every visible object, pressed or not.
        /// </summary>
        public virtual void MouseUp(double x, double y, int id)
        {
            if (Visible)
            {
                if (MousePressed.ContainsKey(id) == false)
                {
                    MousePressed.Add(id, false);
                }

                if (MousePressed[id] == true)
                {

                    if (mEvents != null)
                    {
                        mEvents.RunOnMouseUnpressing(this, x, y, id);
                    }
                }

                MousePressed[id] = false;

                for (int i = Parts.Count - 1; i > -1; i--)
                {
                    // Guards against handlers that remove children during the loop. For example,
                    // with three parts, if the one at index 2 removes two of them, the next pass
                    // has i = 1 and Count = 1, so the loop stops.
                    if (Parts.Count <= i) break;

                    Parts[i].MouseUp(x, y, id);
                }

                for (int i = Components.Count - 1; i > -1; i--)
                {
                    if (Components.Count <= i) break;

                    Components[i].MouseUp(x, y, id);
                }

                OnMouseUp(x, y, id);
            }
        }
        public virtual void OnMouseUp(double x, double y, int id)
        {
        }


        /// <summary>
        /// Reports a resize through the same scale event that SetScale raises.
        /// </summary>
        protected virtual void OnResized()
        {
            if (mEvents != null)
            {
                mEvents.RunOnScaleChanged();
            }
        }

        public virtual void OnUpdate()
        {

        }

        public virtual void Render(IGraphicsDevice canvas, Parent parent)
        {
        }

        public virtual void BeforeRender(IGraphicsDevice canvas, Parent parent)
        {
        }

        public virtual void AfterRender(IGraphicsDevice canvas, Parent parent)
        {
            // Reading Events creates the events object if none exists, so this check always passes
            // and render subscribers are called after every render of this object.
            if (this.Events != null)
            {
                this.Events.RunOnRender(canvas, parent);
            }
        }

        /// <summary>
        /// Moves the specified component to the front.
        /// </summary>
        /// <param name="component">The BaseObject to move to front.</param>
        /// <returns></returns>
        public bool MoveToFront(BaseObject component)
        {
            if (Parts.Contains(component))
            {
                if (Parts[Parts.Count - 1] != component)
                {
                    Parts.Remove(component);
                    Parts.Add(component);
                    return true;
                }
            }

            if (Components.Contains(component))
            {
                if (Components[Components.Count - 1] != component)
                {
                    Components.Remove(component);
                    Components.Add(component);
                    return true;
                }
            }


            return false;
        }

        public override string ToString()
        {
            return GetType().Name + " - " + Name;
        }

        /// <summary>
        /// Visits components from the front item backwards, recursively, and calls this object's
        /// OnPreRender after all of them. Parts are not visited.
        /// </summary>
        public void PreRender()
        {
            for (int i = Components.Count - 1; i >= 0; i--)
            {
                Components[i].PreRender();
            }

            OnPreRender();
        }

        public virtual void OnPreRender()
        {
        }


        /// <summary>
        /// Needs a parent so that the copy can resolve percentage dimensions while its properties
        /// are copied. The runtime type must have a constructor taking just the manager. The copy's
        /// Parent is set, but the copy is not added to the parent's lists; because AddComponent
        /// rejects an object that has a parent, Detach it before adding it anywhere. Parts are not
        /// copied.
        /// </summary>
        public BaseObject Copy()
        {
            if (Parent == null)
            {
                throw new Exception("You can't copy a BaseObject that has no Parent.");
            }

            // Constructed with one argument, so for types that use the single-argument base
            // constructor the copy is created as a part, with no name registration and
            // untouchable, whatever the source was.
            BaseObject c = (BaseObject)Activator.CreateInstance(GetType(), new object[] { EngineCore });
            c.Parent = Parent; // Add it to the container to get correct dimension.



            // Copy all property values.
            c.CopyPropertiesFrom(this);


            // Reversing and then iterating from the last index back keeps the original order: [A,
            // B, C] becomes [C, B, A], and i = 2, 1, 0 visits A, B, C. Working on a snapshot
            // protects the loop from changes to the live list.
            List<BaseObject> nonValidComps = new List<BaseObject>(GetComponents());
            nonValidComps.Reverse();
            // Loops trough all components in this BaseObject
            for (int i = nonValidComps.Count - 1; i > -1; i--)
            {
                BaseObject comp = nonValidComps[i].Copy();
                // Each child copy gets the original child's parent, which is this object. Detach
                // clears that link so AddComponent accepts the copy for the new object.
                comp.Detach();
                c.AddComponent(comp); // Adds it to the component. so it will have corrent dimension.
            }

            return c;
        }


        /// <summary>
        /// Depth-first, pre-order search by Name through components only, returning the first
        /// match. The name map is not consulted, so objects outside this subtree are never found.
        /// </summary>
        public BaseObject Find(string name)
        {
            if (Name.Equals(name))
            {
                return this;
            }
            else
            {
                foreach (var v in GetComponents())
                {
                    BaseObject obj = v.Find(name);
                    if (obj != null)
                        return obj;
                }

                return null;
            }
        }

        /// <summary>
        /// Same traversal as Find, matching TagName. Objects that never had TagName set hold an
        /// empty string, so searching for an empty tag returns this object.
        /// </summary>
        public BaseObject FindByTag(string tagName)
        {
            if (TagName.Equals(tagName))
            {
                return this;
            }
            else
            {
                foreach (var v in GetComponents())
                {
                    BaseObject obj = v.FindByTag(tagName);
                    if (obj != null)
                        return obj;
                }

                return null;
            }
        }

        /// <summary>
        /// The cast throws InvalidCastException when the first match is of another type; when
        /// nothing matches, the result is null.
        /// </summary>
        public T FindByTag<T>(string tagName) where T : BaseObject
        {
            return (T)FindByTag(tagName);
        }

        /// <summary>
        /// Compares the property's text form against propertyValue, and only for objects where the
        /// property is complete. It searches this object and then its components depth-first.
        /// </summary>
        public BaseObject Find(string propertyName, string propertyValue)
        {
            EntityProperty prop = GetProperty(propertyName);
            if (prop.IsComplete() && prop.ToString().Equals(propertyValue))
            {
                return this;
            }
            else
            {
                foreach (var v in GetComponents())
                {
                    BaseObject obj = v.Find(propertyName, propertyValue);
                    if (obj != null)
                        return obj;
                }

                return null;
            }
        }

        /// <summary>
        /// Same test as Find with a property, but it descends only through Parts.
        /// </summary>
        public BaseObject FindPart(string propertyName, string propertyValue)
        {
            EntityProperty prop = GetProperty(propertyName);
            if (prop.IsComplete() && prop.ToString().Equals(propertyValue))
            {
                return this;
            }
            else
            {
                foreach (var v in GetParts())
                {
                    BaseObject obj = v.FindPart(propertyName, propertyValue);
                    if (obj != null)
                        return obj;
                }

                return null;
            }
        }

        public List<T> FindAll<T>() where T : BaseObject
        {
            List<T> output = new List<T>();
            this.FindAll<T>(output);
            return output;
        }

        /// <summary>
        /// Adds every component and part of type T in the subtree, excluding this object, each
        /// followed by its own descendants, with components before parts at every level.
        /// </summary>
        void FindAll<T>(List<T> to) where T : BaseObject
        {
            foreach (var v in GetComponents())
            {
                if (v is T) to.Add((T)v);
                v.FindAll<T>(to);
            }


            foreach (var v in GetParts())
            {
                if (v is T) to.Add((T)v);
                v.FindAll<T>(to);
            }
        }

        /// <summary>
        /// Combines Find and FindPart: it checks this object, then every component subtree, then
        /// every part subtree, and returns the first match.
        /// </summary>
        public BaseObject FindAny(string propertyName, string propertyValue)
        {
            EntityProperty prop = GetProperty(propertyName);
            if (prop.IsComplete() && prop.ToString().Equals(propertyValue))
            {
                return this;
            }
            else
            {
                foreach (var v in GetComponents())
                {
                    BaseObject obj = v.FindAny(propertyName, propertyValue);
                    if (obj != null)
                        return obj;
                }

                foreach (var v in GetParts())
                {
                    BaseObject obj = v.FindAny(propertyName, propertyValue);
                    if (obj != null)
                        return obj;
                }

                return null;
            }
        }
    }
}

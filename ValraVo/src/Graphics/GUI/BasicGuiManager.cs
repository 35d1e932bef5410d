/*
 * Owns the root Panel of the interface and routes touch input, rendering, and loading and saving
 * of component trees into it. The constructor creates the file manager, factory and root panel,
 * waits until the factory's character textures are loaded, and registers them with the display.
 * Touch callbacks first raise the manager's own events, then forward down, move and up to the root
 * panel. LoadUICode parses text into CustomNode trees and rebuilds BaseObjects recursively, while
 * Save walks a BaseObject's components and writes matching Name, Properties, Events and Components
 * nodes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using SharpDepend;
using SharpDepend.Classes;
using SharpDepend.Datatypes;
using static SharpDepend.Manager;
using SharpDepend.Storage;
using SharpDepend.Storage.DataFormats;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.EntityProperties;

namespace ValraVo.Graphics.GUI
{
    public class BasicGuiManager : ITouchListener
    {
        public readonly Panel MainPanel;

        public IGraphicsDisplay Display { get; private set; }
        public FileManager FileManager { get; private set; }
        public Factory Factory { get; private set; }

        internal readonly Dictionary<string, BaseObject> AllBaseObjectsMapped = new Dictionary<string, BaseObject>();

        public BasicGuiManager(IGraphicsDisplay display)
        {
            this.Display = display;

            this.FileManager = new FileManager(this);
            this.Factory = new Factory(this);

            this.MainPanel = new Panel(this);
            this.MainPanel.Texture = Factory.TextureWhite;
            this.MainPanel.BackgroundColor = Color.Pink;
            // Pixel units rather than percent, so Draw can assign the render size straight to
            // Width and Height.
            this.MainPanel.DimensionInProcent = false;

            // Register chars
            while (!Factory.TextureCharsIsLoaded)
            {
                // Polls every 10 ms with no timeout, so the constructor blocks the calling thread
                // until the factory reports the character textures as loaded.
                ThreadManager.Sleep(10);
            }

            // Null slots in the character table are skipped, and a base texture is registered only
            // if the graphics device does not already hold it, so a texture shared by several
            // characters is registered once.
            foreach (RTexture t in Factory.TextureChars)
            {
                if (t != null)
                {
                    if (!display.GraphicsDevice.Textures.Contains(t.BaseTexture))
                        display.RegisterTexture(t.BaseTexture);
                }
            }
        }

        /// <summary>
        /// Subscribers to PointDown see the touch before the root panel does; the return value
        /// comes from the panel's MouseDown, not from the handlers.
        /// </summary>
        public bool OnMouseDown(ref TouchLocation location, int id, int touchCount)
        {
            // Copying the event to a local before the null check means that removing a handler
            // between the check and the call cannot cause a null invocation; the other touch
            // methods use the same pattern.
            EventHandlerMouseDownAction p = PointDown;
            if (p != null)
                p(ref location, id, touchCount);
            return MainPanel.MouseDown(location.X, location.Y, id);
        }

        public void OnMouseMove(ref TouchLocation location, int id, int touchCount)
        {
            EventHandlerMouseAction p = PointMove;
            if (p != null)
                p(ref location, id, touchCount);
            MainPanel.MouseMove(location.X, location.Y, id);
        }

        public void OnMouseUp(ref TouchLocation location, int id, int touchCount)
        {
            EventHandlerMouseAction p = PointUp;
            if (p != null)
                p(ref location, id, touchCount);
            MainPanel.MouseUp(location.X, location.Y, id);
        }

        /// <summary>
        /// Wheel and hover input only raise the manager's events and are not passed on to
        /// MainPanel.
        /// </summary>
        public void OnMouseWheel(ref TouchLocation location)
        {
            EventHandlerMouseWheelAction p = PointWheel;
            if (p != null)
                p(ref location);
        }

        public void OnMouseHover(ref TouchLocation location, int id, int touchCount)
        {
            EventHandlerMouseAction p = PointHover;
            if (p != null)
                p(ref location, id, touchCount);
        }

        /// <summary>
        /// Resizes the root panel to the device's render size on every call, so MainPanel always
        /// fills the output. For example, 1280 by 720 sets Width 1280 and Height 720. It then
        /// renders the tree from the default parent with that resolution set.
        /// </summary>
        public void Draw(IGraphicsDevice graphicsHost)
        {
            int width = graphicsHost.RenderWidth;
            int height = graphicsHost.RenderHeight;

            MainPanel.Width = width;
            MainPanel.Height = height;

            Parent parent = Parent.Default;
            parent.SetResolution(width, height);

            MainPanel.Render(graphicsHost, parent);
        }

        public event EventHandlerMouseDownAction PointDown;
        public event EventHandlerMouseAction PointMove;
        public event EventHandlerMouseAction PointUp;
        public event EventHandlerMouseWheelAction PointWheel;
        public event EventHandlerMouseAction PointHover;

        /// <summary>
        /// Read live from the shared TouchManager instance, not counted by this class.
        /// </summary>
        public int TouchCount
        {
            get
            {
                return TouchManager.Instance.TouchCount;
            }
        }

        public double TimeRenderElapsedD { get; set; }

        /// <summary>
        /// Loads into MainPanel as a component, so the root node of the text becomes a new child of
        /// MainPanel.
        /// </summary>
        public void LoadUICode(string uiCode)
        {
            LoadUICodeToPanel(uiCode, MainPanel, false);
        }

        public void LoadUICodeToPanel(string uiCode, BaseObject inComponent, bool asPart)
        {
            CustomNode cc = new CustomNode();

            // The text is encoded as UTF-8 and parsed with the SimpleC2 format into a CustomNode;
            // the stream is disposed once the node tree has been read.
            using (MemoryStream ms = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(uiCode)))
            {
                cc.SetData(new SimpleC2(), ms);
            }

            LoadUICodeToPanel(cc, inComponent, asPart);
        }

        public void LoadUICodeToPanel(CustomNode file, BaseObject inComponent, bool asPart)
        {
            LoadUICodeToPanel(file, inComponent, asPart, false);
        }

        /// <summary>
        /// Builds one BaseObject from a node and then recurses into its children. The node's Name
        /// is the type name passed to BaseObject.Create. When rootNodeIsTheComponent is true, the
        /// node's properties and children are applied to inComponent itself, and nothing new is
        /// attached. Each call has its own try block, so a child that fails is logged and its
        /// siblings still load.
        /// </summary>
        public void LoadUICodeToPanel(CustomNode file, BaseObject inComponent, bool asPart, bool rootNodeIsTheComponent)
        {
            try
            {
                string typePanel = file.Name;


                BaseObject obj = null;

                if (rootNodeIsTheComponent)
                    obj = inComponent;
                else
                    obj = BaseObject.Create(typePanel, this);

                if (obj != null)
                {
                    // hack to fix a bug with property: WindowEvent
                    // Using the hack beacuse it will detect when teh property window event is triggered, if the name is not initialize correctly
                    obj.Name = "NOT_INITIALIZED";

                    // The new object is attached to its parent before its properties are read, so
                    // if a later step throws, the partly set up object stays in the tree.
                    if (!rootNodeIsTheComponent)
                    {
                        if (asPart)
                            inComponent.AddPart(obj);
                        else
                            inComponent.AddComponent(obj);
                    }
                    // The real name from the node replaces the placeholder only after the object
                    // has been attached.
                    obj.Name = file.GetPropertyValue("Name");

                    // set properties
                    CustomNode properties = file.Get("Properties");
                    if (properties != null)
                    {
                        // Properties are applied in file order, and each value goes as text to
                        // DefinedProperties.Parse.
                        for (int p = 0; p < properties.Properties.Count; p++)
                        {
                            SharpDepend.Storage.Property pro = properties.Properties[p];
                            DefinedProperties.Parse(obj, pro.Name, pro.Value);
                        }
                    }

                    // Add events to components
                    CustomNode events = file.Get("Events");
                    if (events != null)
                    {
                        for (int e = 0; e < events.Nodes.Count; e++)
                        {
                            CustomNode node = events.Nodes[e];

                            string output = node.GetPropertyValue("Output");

                            for (int i = 0; i < node.Nodes.Count; i++)
                            {
                                CustomNode eventNodeConnector = node.Nodes[i];

                                string name = eventNodeConnector.GetPropertyValue("Name");
                                string input = eventNodeConnector.GetPropertyValue("Input");
                            }
                        }
                    }

                    // load components
                    CustomNode components = file.Get("Components");
                    if (components != null)
                    {
                        // Children under Components are added with AddComponent and those under
                        // Parts with AddPart; the asPart flag passed down chooses which.
                        for (int c = 0; c < components.Nodes.Count; c++)
                            LoadUICodeToPanel(components.Nodes[c], obj, false, false);
                    }

                    // load partss
                    CustomNode parts = file.Get("Parts");
                    if (parts != null)
                    {
                        for (int p = 0; p < parts.Nodes.Count; p++)
                            LoadUICodeToPanel(parts.Nodes[p], obj, true, false);
                    }
                }
                else
                    Log.Error(null, "BaseObject " + typePanel + " don't exist.");
            }
            catch (Exception ex)
            {
                Log.Error(null, "Could not load BaseObject '" + file.Name + "' from CustomNode. Error message: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes saveComponent and its component subtree to a file whose single top-level node is
        /// named World, using the SimpleC format.
        /// </summary>
        public void Save(string filename, BaseObject saveComponent)
        {
            CustomNodeFile nodeFile = new CustomNodeFile(new SimpleC());
            nodeFile.Name = "CreativeEditor file 1.0";

            CustomNode worldNode = new CustomNode();
            nodeFile.AddNode(worldNode);
            worldNode.Name = "World";

            Save(saveComponent, worldNode);

            // The file is opened through SharpDepend's file manager, and the stream is disposed
            // after writing.
            using (Stream stream = SharpDepend.Manager.FileManager.OpenFile(filename))
            {
                nodeFile.Save(stream);
            }
        }

        /// <summary>
        /// With onlyComponents false this behaves like the two-argument Save. With true,
        /// saveComponent itself is left out and each of its direct components becomes a top-level
        /// node under World.
        /// </summary>
        public void Save(string filename, BaseObject saveComponent, bool onlyComponents)
        {
            if (!onlyComponents)
            {
                Save(filename, saveComponent);
            }
            else
            {
                CustomNodeFile nodeFile = new CustomNodeFile(new SimpleC());
                nodeFile.Name = "CreativeEditor file 1.0";

                CustomNode worldNode = new CustomNode();
                nodeFile.AddNode(worldNode);
                worldNode.Name = "World";

                List<BaseObject> components = saveComponent.GetComponents();
                if (components.Count > 0)
                {
                    for (int i = 0; i < components.Count; i++)
                    {
                        BaseObject comp = components[i];

                        Save(comp, worldNode);
                    }
                }

                using (Stream stream = SharpDepend.Manager.FileManager.OpenFile(filename))
                {
                    nodeFile.Save(stream);
                }
            }
        }

        /// <summary>
        /// Appends one node for fromComponent under inNode, named after its runtime type so that
        /// loading can recreate it with BaseObject.Create. The node gets a Name property plus
        /// Properties, Events and Components child nodes, each written only when it is non-empty.
        /// </summary>
        public void Save(BaseObject fromComponent, CustomNode inNode)
        {
            CustomNode componentNode = new CustomNode();
            inNode.AddNode(componentNode);
            componentNode.Name = fromComponent.GetType().Name;
            componentNode.AddProperty(new SharpDepend.Storage.Property("Name", fromComponent.Name));

            // save properties
            string[] allPropertiesDefinisions = DefinedProperties.GetAllPropertyDefinisions(fromComponent);
            if (allPropertiesDefinisions.Length > 0)
            { 
                CustomNode propertiesNode = new CustomNode();
                propertiesNode.Name = "Properties";
                componentNode.AddNode(propertiesNode);

                for (int p = 0; p < allPropertiesDefinisions.Length; p++)
                {
                    // Each value is stored as the string from ToString(true), the text that the
                    // loader later passes back to DefinedProperties.Parse.
                    EntityProperty property = fromComponent.GetProperty(allPropertiesDefinisions[p]);

                    SharpDepend.Storage.Property prop = new SharpDepend.Storage.Property(property.Name, property.ToString(true));
                    propertiesNode.AddProperty(prop);
                }
            }

            // save events
            EventConnectionInfo[] theEventConnections = DefinedEvents.GetAllEventConnections(fromComponent);
            if (theEventConnections.Length > 0)
            {
                CustomNode eventsNode = new CustomNode();
                eventsNode.Name = "Events";
                componentNode.AddNode(eventsNode);

                // Each connection becomes an Event node holding its Output name, with one
                // Connection child per destination that holds the destination object's Name and
                // its input name; destinations are written by name, not by reference.
                foreach (EventConnectionInfo eventConnection in theEventConnections)
                {
                    CustomNode eventNode = new CustomNode();
                    eventsNode.AddNode(eventNode);
                    eventNode.Name = "Event";
                    eventNode.AddProperty(new SharpDepend.Storage.Property("Output", eventConnection.SourceOutput));

                    foreach (KeyValuePair<BaseObject, KeyValuePair<string, EventOnEventRun>> destinationConnection in eventConnection.DestinationInputs)
                    {
                        CustomNode connectorNode = new CustomNode();
                        eventNode.AddNode(connectorNode);
                        connectorNode.Name = "Connection";
                        connectorNode.AddProperty(new SharpDepend.Storage.Property("Name", destinationConnection.Key.Name));
                        connectorNode.AddProperty(new SharpDepend.Storage.Property("Input", destinationConnection.Value.Key));
                    }

                }
            }

            // save components
            List<BaseObject> components = fromComponent.GetComponents();
            // Only components are recursed into; this method does not write the parts of
            // fromComponent.
            if (components.Count > 0)
            {
                CustomNode componentsNode = new CustomNode();
                componentsNode.Name = "Components";
                componentNode.AddNode(componentsNode);

                for (int i = 0; i < components.Count; i++)
                {
                    BaseObject comp = components[i];

                    Save(comp, componentsNode);
                }
            }
        }
    }
}

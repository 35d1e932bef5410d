using System;
using System.Collections.Generic;
using ValraVo.Graphics.Components;
using RaltaTo.Core.Utils;

namespace ValraVo.Graphics
{
	/// <summary>
    /// Descibes an isolated class which can be sent between BaseObjects which represents signals in an event map.
    /// </summary>
	public struct EventConnect
	{
        Dictionary<BaseObject, KeyValuePair<string, EventOnEventRun>> events;
		
		/// <summary>
        /// Binds a BaseObject Input to this EventConnect object. This event connect will, whenever the "Trigger" method is called invoke the methods of all event inputs bound to this event connect.
        /// </summary>
        /// <param name="baseObjectDestination">The BaseObject of the event input that will be called whenever the "trigger" is pulled</param>
        /// <param name="input">The input of the event whenever the "Trigger" method is called.</param>
		public void AddEvent(BaseObject baseObjectDestination, string input, EventOnEventRun onRun)
		{
			// Before the first AddEvent, events is null, so GetEventConnectorPairs returns null
			// and Trigger cannot iterate.
			if (events == null)
			{
				events = new Dictionary<BaseObject, KeyValuePair<string, EventOnEventRun>>();
			}			
			// There is one entry per destination object, so connecting the same destination twice
			// throws, even with a different input.
			events.Add(baseObjectDestination, new KeyValuePair<string, EventOnEventRun>(input, onRun));
		}
		
		public Dictionary<BaseObject, KeyValuePair<string, EventOnEventRun>> GetEventConnectorPairs()
		{
			return events;
		}
		
		public void Trigger()
		{
			foreach(KeyValuePair<BaseObject, KeyValuePair<string, EventOnEventRun>> kvp in events)
			{
				// The handler receives only the destination object and is not given the input
				// name.
				kvp.Value.Value(kvp.Key);
			}
		}
		
	}
	
	public struct EventConnectionInfo
	{
        /// <summary>
        /// The base object of thhe event output.
        /// </summary>
        public BaseObject SourceBaseObject;
		public string SourceOutput;
		public Dictionary<BaseObject, KeyValuePair<string, EventOnEventRun>> DestinationInputs;
		
		public EventConnectionInfo(BaseObject sourceBaseObject, string sourceOutput, EventConnect eventConnectors)
		{
			SourceBaseObject = sourceBaseObject;
			SourceOutput = sourceOutput;
			// This holds the live map rather than a snapshot, so later connections show up in it.
			DestinationInputs = eventConnectors.GetEventConnectorPairs();
		}
	}

	public static class DefinedEvents
	{
		private static Dictionary<Type, Dictionary<string, EventOnEventRun>> DefinedEntityEventInputs = new Dictionary<Type, Dictionary<string, EventOnEventRun>>();
		private static Dictionary<Type, List<string>> DefinedEntityEventOutputs = new Dictionary<Type, List<string>>();
		
		public static void AddEventInput(Type baseObjectType, string outputName, EventOnEventRun onRun)
		{
			if (DefinedEntityEventInputs.ContainsKey(baseObjectType) == false)
			{
				DefinedEntityEventInputs.Add(baseObjectType, new Dictionary<string, EventOnEventRun>());
			}
			
			if(DefinedEntityEventInputs[baseObjectType].ContainsKey(outputName) == false)
			{
				DefinedEntityEventInputs[baseObjectType].Add(outputName, onRun);
			}
			else
				throw new Exception("eventName '" + outputName + "' already exist in baseObject '" + baseObjectType.Name + "'");
		}
		
		public static void AddEventOutput(Type baseObjectType, string inputName)
		{
			if (DefinedEntityEventOutputs.ContainsKey(baseObjectType) == false)
			{
				DefinedEntityEventOutputs.Add(baseObjectType, new List<string>());
			}

			if(DefinedEntityEventOutputs[baseObjectType].Contains(inputName) == false)
			{
				DefinedEntityEventOutputs[baseObjectType].Add(inputName);
			}
			else
				throw new Exception("inputName '" + inputName + "' already exist in baseObject '" + baseObjectType.Name + "'");
		}
		
		/// <summary>
		/// Binds an event which form the base object to the destination object's predefined event inputs
		/// </summary>
		/// <param name="baseObjectSource">The BaseObject of the output event</param>
		/// <param name="outputName">The output name of the event </param>
		/// <param name="baseObjectDestination">The base object of the event input destination.</param>
		/// <param name="inputName">The input name of the event input of the destination object.</param>
		public static void ConnectEvent(BaseObject baseObjectSource, string outputName, BaseObject baseObjectDestination, string inputName)
		{	
			// The source entry is created before the checks below, so a rejected connection still
			// leaves an empty map, and GetAllEventConnections then returns an empty array.
			if(EventConnections.ContainsKey(baseObjectSource) == false)
			{
				EventConnections.Add(baseObjectSource, new Dictionary<string, EventConnect>());
			}
			
			// Lookups use the exact runtime type, so names registered for a base type do not apply
			// to subclasses. The input name must be registered with AddEventInput.
			if(DefinedEntityEventInputs.ContainsKey(baseObjectDestination.GetType()) == false)
			{
				throw new Exception("BaseObject '" + baseObjectDestination + "' doesent have any event inputs at all.");
			}
			
			if(DefinedEntityEventInputs[baseObjectDestination.GetType()].ContainsKey(inputName) == false)
			{
				throw new Exception("BaseObject '" + baseObjectDestination + "' doesent have event inputs '" + inputName + "'.");
			}
			
			EventOnEventRun onRun = DefinedEntityEventInputs[baseObjectDestination.GetType()][inputName];
			
			if(EventConnections[baseObjectSource].ContainsKey(outputName) == false)
			{
                EventConnect eventConnector = new EventConnect();

                eventConnector.AddEvent(baseObjectDestination, inputName, onRun);

				EventConnections[ baseObjectSource ].Add(outputName, eventConnector);
			}
			else
			{
                // The indexer returns a copy of the struct, and this works only because that copy
                // shares the map created on the first connection.
                EventConnections[ baseObjectSource ][ outputName ].AddEvent(baseObjectDestination, inputName, onRun);
			}
			
		}
		public static EventConnectionInfo[] GetAllEventConnections(BaseObject fromComponent)
		{
			if(EventConnections.ContainsKey(fromComponent))
			{
				Dictionary<string, EventConnect> kvp = EventConnections[fromComponent];
				EventConnectionInfo[] array = new EventConnectionInfo[kvp.Count];
				
				// Starts at -1 because it is pre-incremented, so the first pair goes to index 0.
				int index = -1;
				foreach(KeyValuePair<string, EventConnect> pair in kvp)
				{
					EventConnectionInfo info = new EventConnectionInfo(fromComponent, pair.Key, pair.Value);				
					array[++index] = info;
				}
				
				return array;
			}
			else
				return EventConnectionInfoEmtyArray;
		}
		
		static EventConnectionInfo[] EventConnectionInfoEmtyArray = new EventConnectionInfo[0];
		
		/// <summary>
		/// Nothing here removes entries, so every connected source and destination stays
		/// referenced.
		/// </summary>
		static Dictionary<BaseObject, Dictionary<string, EventConnect>> EventConnections = new Dictionary<BaseObject, Dictionary<string, EventConnect>>();
		
		public static void Trigger(BaseObject baseObject, string outputName)
		{
			// An unknown source or output name is ignored without error.
			if(EventConnections.ContainsKey(baseObject))
			{
				if(EventConnections[baseObject].ContainsKey(outputName))
				{
					EventConnections[baseObject][outputName].Trigger();
				}
			}
		}
		
		public static void Trigger(BaseObject baseObject, string outputName, object parameters)
		{
		}
	}
	
	
	/// <summary>
	/// Pairs a property name with its delegates. Parse and ToString pass the name along, while
	/// SetProperty and GetProperty do not.
	/// </summary>
	public class EntitySpecifiedPropertyInfo
	{
        /// <summary>
        /// The name of the property
        /// </summary>
		string m_propertyName;
		EventOnPropertySet m_setProperty;
		EventOnPropertyGet m_getProperty;
		EventOnPropertyToString m_toString;
		EventOnPropertyParse m_parse;
		
        public EntitySpecifiedPropertyInfo(string propertyName, EventOnPropertySet setProperty, EventOnPropertyGet getProperty, EventOnPropertyToString toString, EventOnPropertyParse parse)
		{
            m_propertyName = propertyName;
            m_setProperty = setProperty;
			m_getProperty = getProperty;
			m_toString = toString;
			m_parse = parse;
		}
		
		public void SetProperty(BaseObject baseObject, object value)
		{
			m_setProperty(baseObject, value);
		}
		
		public object GetProperty(BaseObject baseObject)
		{
			return m_getProperty(baseObject);
		}
		
		public void Parse(BaseObject baseObject, string data)
		{
			m_parse(baseObject, m_propertyName, data);
		}
		
		public string ToString(BaseObject baseObject)
		{
			return m_toString(baseObject, m_propertyName);
		}
	}
}

using Carbon.Core;
using Carbon.Core.Collections;
using Carbon.Core.Collections.Extensions;
using Carbon.Core.Services;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Carbon.Audio
{
    /// <summary>
    /// Loads the project file on SetUp and builds the lookup tables; the name service must be bound
    /// before SetUp, because building the tables registers event names with it.
    /// </summary>
    public class WwiseProjectDataService : ISetUp, IUse<WwiseNameService>
    {
        WwiseProjectData mWwiseProjectData;

        /// <summary>
        /// A collection of the project events
        /// </summary>
        Dictionary<WwiseShortID, WwiseProjectEvent> mEvents;
        /// <summary>
        /// A collection of the project events
        /// </summary>
        public DictionaryExtensions.ValueIterator<WwiseShortID, WwiseProjectEvent> Events
        {
            get
            {
                return mEvents.Values;
            }
        }

        Dictionary<WwiseShortID, AudioTag> mEventTags;

        /// <summary>
        /// A collection of all the project objects (events, states, switches, parameters)
        /// </summary>
        Dictionary<WwiseObjectIDWrapper, WwiseProjectObject> mAllProjectObjects;
        public DictionaryExtensions.ValueIterator<WwiseObjectIDWrapper, WwiseProjectObject> ProjectObjects
        {
            get { return mAllProjectObjects.Values; }
        }

        /// <summary>
        /// A map of the project guids to their short ids
        /// </summary>
        Dictionary<WwiseObjectIDWrapper, WwiseShortID> mObjectIDToShortIDs;

        /// <summary>
        /// A map of object ids to their fully qualified names
        /// </summary>
        Dictionary<WwiseObjectIDWrapper, string> mFullyQualifiedNames;

        /// <summary>
        /// A collection of project guids
        /// </summary>
        public DictionaryExtensions.KeyIterator<WwiseObjectIDWrapper, WwiseProjectObject> ProjectGuids
        {
            get
            {
                return mAllProjectObjects.Keys;
            }
        }

        /// <summary>
        /// A map of switch groups to the switch values in that group.
        /// </summary>
        Dictionary<WwiseShortID, Collection<WwiseShortID>> mSwitchDictionary;

        string mFullProjectFilename;

        WwiseNameService mNameService;

        public WwiseProjectDataService(string fullProjectFilename)
        {
            mFullProjectFilename = fullProjectFilename;
        }

        /// <summary>
        /// The wrapper of a GUID string, with its short ID from the loaded project; an unknown GUID
        /// stays unresolved.
        /// </summary>
        public WwiseObjectIDWrapper ResolveWwiseGuid(string guid)
        {
            WwiseObjectIDWrapper wrapper = Guid.Parse(guid);
            return TryGetWwiseShortID(wrapper, out var id) ? new WwiseObjectIDWrapper(wrapper.Guid, id) : wrapper;
        }

        /// <summary>
        /// For getting information about events.
        /// </summary>
        public bool TryGetEvent(WwiseShortID eventID, out WwiseProjectEvent wwiseProjectEvent)
        {
            return mEvents.TryGetValue(eventID, out wwiseProjectEvent);
        }

        /// <summary>
        /// Gives the tag of key tagKey that the event eventID carries; an event without one, or the
        /// Invalid ID on either argument, fails with AudioTag.None.
        /// </summary>
        public bool TryGetEventTag(WwiseShortID eventID, WwiseShortID tagKey, out AudioTag tag)
        {
            AudioTag tempTag;

            if (eventID.IsValid && tagKey.IsValid)
            {
                if (mEventTags.TryGetValue(WwiseShortID.Combine(eventID, tagKey), out tempTag) && tempTag.Key == tagKey)
                {
                    tag = tempTag;

                    return true;
                }
            }

            tag = AudioTag.None;

            return false;
        }

        /// <summary>
        /// Finds the associated ShortID for the given wrapper, if present.
        /// </summary>
        /// <param name="wrapper">The wrapper to look up</param>
        /// <param name="id">The ShortID associated with the wrapper, WwiseShortID.Invalid if not present</param>
        /// <returns>True if the wrapper was found, false otherwise</returns>
        public bool TryGetWwiseShortID(WwiseObjectIDWrapper wrapper, out WwiseShortID id)
        {
            return mObjectIDToShortIDs.TryGetValue(wrapper, out id);
        }

        /// <summary>
        /// Looks up the Wwise Project Object associated with the given wrapper
        /// </summary>
        /// <param name="wrapper">Wwise Object ID to look for</param>
        /// <param name="projectObject">The object associated with the wrapper, null otherwise</param>
        /// <returns>True if the object was found, false otherwise</returns>
        public bool TryGetProjectObject(WwiseObjectIDWrapper wrapper, out WwiseProjectObject projectObject)
        {
            return mAllProjectObjects.TryGetValue(wrapper, out projectObject);
        }

        public bool TryGetFullyQualifiedName(WwiseObjectIDWrapper wrapper, out string fullyQualifiedName)
        {
            return mFullyQualifiedNames.TryGetValue(wrapper, out fullyQualifiedName);
        }

        public bool TryGetSwitchValuesInGroup(WwiseShortID group, out Collection<WwiseShortID> values)
        {
            return mSwitchDictionary.TryGetValue(group, out values);
        }

        /// <summary>
        /// On a miss this returns the default ID, whose value is 0, the same as Invalid, and logs
        /// only while debugging, so callers must check IsValid.
        /// </summary>
        public WwiseShortID GetWwiseShortID(WwiseObjectIDWrapper wrapper)
        {
            WwiseShortID id;

            if(!mObjectIDToShortIDs.TryGetValue(wrapper, out id))
            {
                String error = 
                    String.Format("Unexpected Wwise ID {0}!  No Wwise project object with that guid. " +
                        "Is the object referenced in WwiseProjects.xml?  Is your soundbanks in Sync?", wrapper);
                if (Debugger.IsAttached)
                {
                    error.Error();
                }
            }

            return id;
        }

        /// <summary>
        /// Old event names are removed before the tables are rebuilt, because rebuilding registers
        /// them again.
        /// </summary>
        public void Reload()
        {
            if (mWwiseProjectData != null)
                mNameService.RemoveNames(mWwiseProjectData.Events);
            LoadWwiseProjectData(mFullProjectFilename);
            BuildObjectList();
        }

        // A switch tag is valid if it maps to a short ID not a hashed value
        public bool IsSwitchWwiseValid(AudioTag tag)
        {
            Collection<WwiseShortID> switchIDs;
            // Does the switch exist in the Wwise Project
            if (TryGetSwitchValuesInGroup(tag.Key, out switchIDs))
            {
                // Check if the switch value is legit
                if (switchIDs.Contains(tag.Value))
                    return true;
            }
            return false;
        }
            

        /// <summary>
        /// Debug validation only logs events without an ID; they are still kept and indexed later.
        /// </summary>
        void LoadWwiseProjectData(string fullWwiseProjectDataFilename)
        {

            // Create and populate mWwiseProjectData
            string serializedData = IOUtils.ReadAllText(fullWwiseProjectDataFilename);
            mWwiseProjectData = ObjectSerializerPersister.PersistFromString<WwiseProjectData>(serializedData);
            Switches = mWwiseProjectData.Switches.AsReadOnly();
            States = mWwiseProjectData.States.AsReadOnly();
            Parameters = mWwiseProjectData.Parameters.AsReadOnly();

            // Validation
            if (Debugger.IsAttached)
            {
                // Events
                foreach (var internalEvent in mWwiseProjectData.Events)
                {                    
                    if (internalEvent.WwiseObjectIDWrapper == WwiseObjectIDWrapper.None)
                    {
                        String error =
                            String.Format("{0} {1} does not have a valid Wwise ID - Which should point to a Wwise project object. " +
                                "Is your soundbanks in Sync?", internalEvent.GetType(), internalEvent.Name);
                        error.Error();
                        continue;
                    }
                }
            }
        }

        /// <summary>
        /// Every Dictionary.Add here throws on a duplicate Guid across switches, events, states and
        /// parameters, and also on two events whose names hash alike.
        /// </summary>
        void BuildObjectList()
        {
            mObjectIDToShortIDs = new Dictionary<WwiseObjectIDWrapper, WwiseShortID>();
            mAllProjectObjects = new Dictionary<WwiseObjectIDWrapper, WwiseProjectObject>();
            mEvents = new Dictionary<WwiseShortID, WwiseProjectEvent>();
            mSwitchDictionary = new Dictionary<WwiseShortID, Collection<WwiseShortID>>();

            // Construct mSwitchDictionary
            foreach (var group in mWwiseProjectData.Switches)
            {
                foreach (var value in group.Values)
                    mAllProjectObjects.Add(value.Guid, value);

                // Add the switch group to all objects
                mAllProjectObjects.Add(group.Guid, group);
            }

            // Construct everything else
            foreach (var internalEvent in mWwiseProjectData.Events)
            {
                // Events are keyed by the hash of their name, so lookups by name hash and by
                // Guid-derived short ID are separate.
                mEvents.Add(WwiseShortID.HashString(internalEvent.Name), internalEvent);
                mAllProjectObjects.Add(internalEvent.Guid, internalEvent);
            }

            foreach (var state in mWwiseProjectData.States)
            {
                foreach (var value in state.Values)
                    mAllProjectObjects.Add(value.Guid, value);
                mAllProjectObjects.Add(state.Guid, state);
            }

            foreach (var parameter in mWwiseProjectData.Parameters)
            {
                mAllProjectObjects.Add(parameter.Guid, parameter);
            }

            // The short IDs come from name hashes, so objects that share a name, such as switch
            // values in different groups, get the same short ID.
            foreach(KeyValuePair<WwiseObjectIDWrapper, WwiseProjectObject> entry in mAllProjectObjects)
            {
                // Construct the short id lookup
                mObjectIDToShortIDs.Add(entry.Key, WwiseShortID.HashString(entry.Value.Name));
            }

            // This must run after mObjectIDToShortIDs is filled, because BuildSwitchDictionary
            // indexes it by Guid and throws on a miss.
            BuildShortIDDictionary();
            BuildFullyQualifiedNames();

            AddNames(mNameService);
        }

        void BuildFullyQualifiedNames()
        {
            Stack<WwiseProjectObject> stack = new Stack<WwiseProjectObject>();

            mFullyQualifiedNames = new Dictionary<WwiseObjectIDWrapper, string>();

            // The stack stays empty, so every name is built from the "Events" root and the event
            // name only.
            foreach (WwiseProjectObject projectEvent in Events)
            {
                mFullyQualifiedNames[projectEvent.Guid] = NamesUtil.BuildFullyQualifiedName(stack, "Events", projectEvent.Name);
            }
        }

        void AddNames(WwiseNameService nameService)
        {
            foreach (WwiseProjectEvent internalEvent in mEvents.Values)
            {
                nameService.AddName(internalEvent.Name, internalEvent.GuidType(), internalEvent.Guid);
            }
        }

        void BuildTagDictionary()
        {
            mEventTags = new Dictionary<WwiseShortID, AudioTag>();

            foreach (KeyValuePair<WwiseShortID, WwiseProjectEvent> internalEvent in mEvents)
            {
                foreach (AudioTag tag in internalEvent.Value.Tags)
                {
                    // Several events may carry tags of one key; an event's first tag of a key is
                    // kept, and a second one of that key triggers Debug.Fail and is dropped.
                    var eventTagKey = WwiseShortID.Combine(internalEvent.Key, tag.Key);
                    if (!mEventTags.ContainsKey(eventTagKey))
                    {
                        mEventTags.Add(eventTagKey, tag);
                    }
                    else
                    {
                        Debug.Fail("You've got a collision on your tags doofus");
                    }
                }
            }
        }

        void BuildShortIDDictionary()
        {
            BuildTagDictionary();
            BuildSwitchDictionary();
        }

        void BuildSwitchDictionary()
        {
            foreach (var switchGroup in mWwiseProjectData.Switches)
            {
                var shortGroup = mObjectIDToShortIDs[switchGroup.Guid];

                var values = new Collection<WwiseShortID>();

                foreach (var switchValue in switchGroup.Values)
                {
                    var shortValue = mObjectIDToShortIDs[switchValue.Guid];
                    values.Add(shortValue);
                }

                // Throws if two switch groups share a name hash.
                mSwitchDictionary.Add(shortGroup, values);
            }
        }

        #region Services
        void ISetUp.SetUp()
        {
            LoadWwiseProjectData(mFullProjectFilename);
            BuildObjectList();
        }

        /// <summary>
        /// Needs the name service still bound; Unbind before TearDown would leave mNameService null
        /// here.
        /// </summary>
        void ISetUp.TearDown()
        {
            mNameService.RemoveNames(Events);
        }

        void IUse<WwiseNameService>.Bind(WwiseNameService service)
        {
            mNameService = service;
        }

        void IUse<WwiseNameService>.Unbind(WwiseNameService service)
        {
            mNameService = null;
        }

        #endregion
        #region Variants

        /// <summary>
        /// A collection of the parameters in the project
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<WwiseProjectParameter> mParameters;
        public System.Collections.ObjectModel.ReadOnlyCollection<WwiseProjectParameter> Parameters
        {
            get
            {
                return mParameters;
            }
            private set
            {
                mParameters = value;
            }
        }

        /// <summary>
        /// A collection of the switch groups in the project
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<WwiseProjectSwitchGroup> mSwitches;
        public System.Collections.ObjectModel.ReadOnlyCollection<WwiseProjectSwitchGroup> Switches
        {
            get
            {
                return mSwitches;
            }
            private set
            {
                mSwitches = value;
            }
        }

        /// <summary>
        /// A collection of the state groups in the project
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<WwiseProjectStateGroup> mStates;
        public System.Collections.ObjectModel.ReadOnlyCollection<WwiseProjectStateGroup> States
        {
            get
            {
                return mStates;
            }
            private set
            {
                mStates = value;
            }
        }

        #endregion
    } // end-of-class
}

/*
 * Serializable model of a Wwise project: a base object with a name and Guid, subclasses for
 * events, parameters, and switch and state groups and their values, and a WwiseProjectData
 * container for the top-level lists. WwiseProjectDataService deserializes the container from text
 * and indexes every object and nested value by Guid. It keys events and switch groups by the hash
 * of their names, and passes each event's GuidType to the name service when it registers the
 * event.
 */
namespace Carbon.Audio
{
    using Carbon.Core.Collections;
    using System;
    using System.Collections.Generic;

    [Serializable]
    public class WwiseProjectObject
    {
        public string Name { get; set; }
        public Guid Guid { get; set; }

        /// <summary>
        /// Converted from Guid on every get; the data service compares it with
        /// WwiseObjectIDWrapper.None to report events that lack an ID.
        /// </summary>
        public WwiseObjectIDWrapper WwiseObjectIDWrapper { get { return Guid; } }

        public virtual WwiseGuidType GuidType()
        {
            return WwiseGuidType.Unknown;
        }

    } // end-of-class

    [Serializable]
    public class WwiseProjectEvent : WwiseProjectObject
    {
        /// <summary>
        /// Tags are read by the data service into a table keyed by the event and the tag key, so an
        /// event carries at most one tag of a key, and several events may carry tags of one key.
        /// </summary>
        public List<AudioTag> Tags = new List<AudioTag>();

        public enum DurationType
        {
            OneShot = 0,
            Looping
        }

        /// <summary>
        /// Sets the values these properties would hold by default anyway (false, and OneShot = 0);
        /// MaxAttenuation stays 0.
        /// </summary>
        public WwiseProjectEvent() : base()
        {
            HasStopActions = false;
            Duration = DurationType.OneShot;
        }
        
        public bool HasStopActions { get; set; }
        public DurationType Duration { get; set; }
        public float MaxAttenuation { get; set; }

        /// <summary>
        /// Does not chain to the parameterless constructor, but HasStopActions and Duration still
        /// default to false and OneShot.
        /// </summary>
        public WwiseProjectEvent(string name, Guid guid) : base()
        {
            Name = name;
            Guid = guid;
        }

        public override WwiseGuidType GuidType()
        {
            return WwiseGuidType.Event;
        }

    } // end-of-class

    [Serializable]
    public class WwiseProjectParameter : WwiseProjectObject
    {
        public WwiseProjectParameter() : base()
        {

        }

        public WwiseProjectParameter(string name, Guid guid) : base()
        {
            Name = name;
            Guid = guid;
        }

		public override WwiseGuidType GuidType()
		{
            return WwiseGuidType.RTPC;
		}

	} // end-of-class

    [Serializable]
    public class WwiseProjectStateValue : WwiseProjectObject
    {
		public WwiseProjectStateValue() : base()
			{

			}

        public WwiseProjectStateValue(string name, Guid guid) : base()
        {
            Name = name;
            Guid = guid;
		}

		public override WwiseGuidType GuidType()
		{
            return WwiseGuidType.State;
		}

	} // end-of-class

    [Serializable]
	public class WwiseProjectStateGroup : WwiseProjectObject
    {
		public List<WwiseProjectStateValue> Values = new List<WwiseProjectStateValue>();

		public WwiseProjectStateGroup() : base()
		{

		}

		public WwiseProjectStateGroup(string name, Guid guid) : base()
		{
			Name = name;
			Guid = guid;
		}

		/// <summary>
		/// Returns State just as WwiseProjectStateValue does, so GuidType alone cannot tell a group
		/// from one of its values.
		/// </summary>
		public override WwiseGuidType GuidType()
		{
			return WwiseGuidType.State;
		}

	} // end-of-class

    [Serializable]
    public class WwiseProjectSwitchValue : WwiseProjectObject
    {
		public WwiseProjectSwitchValue() : base()
			{

			}

        public WwiseProjectSwitchValue(string name, Guid guid) : base()
        {
            Name = name;
            Guid = guid;
		}

		public override WwiseGuidType GuidType()
		{
            return WwiseGuidType.Switch;
		}

	} // end-of-class

    [Serializable]
    public class WwiseProjectSwitchGroup : WwiseProjectObject
    {
        List<WwiseProjectSwitchValue> mValues = new List<WwiseProjectSwitchValue>();
        public List<WwiseProjectSwitchValue> Values
        {
            get
            {
                return mValues;
            }
            set
            {
                mValues = value;
            }
        }

        public WwiseProjectSwitchGroup() : base()
        {
        }

        public WwiseProjectSwitchGroup(string name, Guid guid) : base()
        {
            Name = name;
            Guid = guid;
        }

		public override WwiseGuidType GuidType()
		{
			// Returns Switch like WwiseProjectSwitchValue, so a group and its values share one
			// kind.
			return WwiseGuidType.Switch;
		}

	} // end-of-class

	[Serializable]
    public class WwiseProjectData
    {
        /// <summary>
        /// Event names must differ even when case is ignored: the data service keys events by
        /// WwiseShortID.HashString(Name), which lowercases first, and Dictionary.Add throws on a
        /// repeat. Every Guid across all four lists and their nested values must also be unique.
        /// </summary>
        List<WwiseProjectEvent> mEvents = new List<WwiseProjectEvent>();
        /// <summary>
        /// A collection of the events in the project
        /// </summary>
        public List<WwiseProjectEvent> Events
        {
            get
            {
                return mEvents;
            }
            // Outside code can add to or clear the list but cannot swap it for another list.
            private set
            {
                mEvents = value;
            }
        }

        List<WwiseProjectParameter> mParameters = new List<WwiseProjectParameter>();
        public List<WwiseProjectParameter> Parameters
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
        /// The data service maps each group's name hash to its values' name hashes, and
        /// IsSwitchWwiseValid accepts a tag only if its Value is listed under its Key.
        /// </summary>
        List<WwiseProjectSwitchGroup> mSwitches = new List<WwiseProjectSwitchGroup>();
        public List<WwiseProjectSwitchGroup> Switches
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
        /// Each state group and every value in it enter the service's Guid index; unlike switches,
        /// they get no group-to-values table.
        /// </summary>
        List<WwiseProjectStateGroup> mStates = new List<WwiseProjectStateGroup>();
        public List<WwiseProjectStateGroup> States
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

	} // end-of-class
} // end-of-namespace

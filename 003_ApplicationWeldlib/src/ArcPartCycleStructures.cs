/*
 * Object model for part-cycle data that is read and written with XmlSerializer. A PpPartCycles
 * root carries a task name and a PpCycles list; each PpCycle names a part and holds a
 * PpCycleProcNames list of procedure-name strings. ArcTask.SavedPartCycles deserializes this model
 * from XML stored on a task.
 */
using System;
using System.Collections;
using System.Xml.Serialization;

namespace DRAVEVIO.Robotics.RobotStudioArc.Business
{
	[XmlRoot("PartCycle")]
	public class PpPartCycles
	{
        [XmlAttribute("TaskName")]
        public string TaskName;
        [XmlElement("Cycles", IsNullable = false)]
        public PpCycles Cycles;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create the object while
        /// deserializing.
        /// </summary>
        public PpPartCycles()
        { }

        public PpPartCycles(PpCycles PpCycles)
        {
            this.Cycles = PpCycles;
        }
    }

    /// <summary>
    /// Because the class implements ICollection, XmlSerializer treats it as a collection: it reads
    /// items through Count and the int indexer and adds them through Add, so the item types of
    /// those two members must match.
    /// </summary>
    [Serializable]
	[XmlRoot("Cycles")]
	public class PpCycles : ICollection
	{
		[XmlElement("Cycle", IsNullable = false)]
        readonly ArrayList cyclesArray = new ArrayList();

		public PpCycle this[int index]
		{
			get { return (PpCycle)cyclesArray[index]; }
		}

		public void CopyTo(Array a, int index)
		{
			cyclesArray.CopyTo(a, index);
		}

		public int Count
		{
			get { return cyclesArray.Count; }
		}

		/// <summary>
		/// SyncRoot is the instance itself and IsSynchronized is false, so code that shares the
		/// list across threads must do its own locking.
		/// </summary>
		public object SyncRoot
		{
			get { return this; }
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public IEnumerator GetEnumerator()
		{
			return cyclesArray.GetEnumerator();
		}

		public void Add(PpCycle newPpCycle)
		{
			cyclesArray.Add(newPpCycle);
		}
	}

    [XmlRoot("Cycle")]
    public class PpCycle
    {
		[XmlAttribute("PartName")]
        public string PartName;
        [XmlElement("ProcNames", IsNullable = false)]
        public PpCycleProcNames ProcNames;

        public PpCycle()
        { }

        public PpCycle(PpCycleProcNames PpCycleProcNames)
        {
            this.ProcNames = PpCycleProcNames;
        }
    }

    [Serializable]
    [XmlRoot("ProcNames")]
    public class PpCycleProcNames : ICollection
    {
        [XmlElement("ProcName", IsNullable = false)]
        readonly ArrayList nameArray = new ArrayList();

        /// <summary>
        /// The cast holds because Add accepts only strings.
        /// </summary>
        public string this[int index]
        {
            get { return (string)nameArray[index]; }
        }

        public void CopyTo(Array a, int index)
        {
            nameArray.CopyTo(a, index);
        }

        public int Count
        {
            get { return nameArray.Count; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public IEnumerator GetEnumerator()
        {
            return nameArray.GetEnumerator();
        }

        public void Add(string newPartProcName)
        {
            nameArray.Add(newPartProcName);
        }
    }
}

namespace EVTARA.FIT.ENI
{
    /// <summary>
    /// Represents an id = project name and FiberID and InternalIDs
    /// </summary>
    public class StorageName
    {
        public string Project { get; internal set; }
        public string FiberID { get; private set; }
        public string InternalID { get; private set; }

        /// <summary>
        /// Project is left null here; it can be set later only from inside this assembly, and it
        /// still takes part in equality.
        /// </summary>
        public StorageName(string fiberId, string internalId)
        {
            FiberID = fiberId;
            InternalID = internalId;
        }

        public StorageName(string project, string fiberId, string internalId)
        {
            Project = project;
            FiberID = fiberId;
            InternalID = internalId;
        }

        /// <summary>
        /// Project is not part of the text form, so two names from different projects can print the
        /// same.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}.{1}", FiberID, InternalID);
        }

        /// <summary>
        /// The hash rests on this joined string, so "a.b" + "c" and "a" + "b.c" hash alike; Equals
        /// still tells them apart.
        /// </summary>
        public override int GetHashCode()
        {
            return string.Format("{0}.{1}.{2}", Project, FiberID, InternalID).GetHashCode();
        }

        public override bool Equals(object obj)
        {
            // Compares each part on its own, so names are equal only when all three parts match.
            var other = obj as StorageName;
            return (object)other != null
                && string.Equals(Project, other.Project)
                && string.Equals(FiberID, other.FiberID)
                && string.Equals(InternalID, other.InternalID);
        }

        public static bool operator ==(StorageName sn1, StorageName sn2)
        {
            // The casts to object keep these null checks from calling this operator again.
            if ((object)sn1 == null && (object)sn2 == null)
                return true;

            if (((object)sn1 == null) != ((object)sn2 == null))
                return false;

            return sn1.Equals(sn2);
        }

        public static bool operator !=(StorageName sn1, StorageName sn2)
        {
            return !(sn1 == sn2);
        }
    }
}

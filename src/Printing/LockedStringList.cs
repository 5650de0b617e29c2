using System.Collections.Generic;
using System.Linq;

namespace Custom.RenraNia.Printing
{
    /// <summary>
    /// Provides a thread-safe list of strings.
    /// </summary>
    internal sealed partial class LockedStringList
    {
        /// <summary>
        /// Shared by all threads and also used as the lock object, so every access locks on this
        /// same instance; replacing it after construction would let callers lock different objects.
        /// </summary>
        private List<string> dataList;

        public LockedStringList()
        {
            this.SetDataList(new List<string>());
            Reset();
        }

        /// <summary>
        /// Clears the data List.
        /// </summary>
        public void Reset()
        {
            try
            {
                lock (GetDataList())
                {
                    GetDataList().Clear();
                }
            }
            finally { }
        }

        /// <summary>
        /// Gets the contents of the data List and empties it.
        /// </summary>
        public string[] TakeAll()
        {
            string[] result = null;

            try
            {
                List<string> dataList = null;
                // Copying and clearing inside one lock makes the take atomic: no Append can land
                // between ToArray and Clear and be lost.
                lock (dataList = GetDataList())
                {
                    if (GetDataList().Count() == 0)
                    {
                        // An empty store yields null, not an empty array, so callers must check
                        // for null.
                        return null;
                    }

                    string[] data = GetDataList().ToArray();
                    GetDataList().Clear();

                    result = data;
                }
            }
            finally { }

            return result;
        }

        /// <summary>
        /// Adds the specified data to the list.
        /// </summary>
        public void Append(string data)
        {
            try
            {
                lock (GetDataList())
                {
                    // Null entries are accepted and stored as given.
                    GetDataList().Add(data);
                }
            }
            finally { }
        }

        #region Getters & Setters

        /// <summary>
        /// [Getter] Getter for dataList.
        /// </summary>
        private List<string> GetDataList()
        {
            return this.dataList;
        }

        /// <summary>
        /// [Setter] Setter for dataList.
        /// </summary>
        private void SetDataList(List<string> in_dataList)
        {
            this.dataList = in_dataList;
        }

        #endregion Getters & Setters

        internal static System.Reflection.AssemblyName GetAssemblyName(System.Reflection.Assembly c, char k, int q) => c.GetName();
    }
}

using System;
using AlveFen.FFrx.Common.Collections;

namespace AlveFen.Common.App
{
    /// <summary>
    /// The documents opened or saved last, newest first, kept in the configuration between starts.
    /// </summary>
    public sealed class RecentDocuments
    {
        private const string SectionName = "RecentDocuments";
        private static RecentDocuments instance;
        private Action<string> open;
        /// <summary>
        /// Set by Initialize; with max 0, Add removes every entry, including the new one.
        /// </summary>
        private int max;

        private RecentDocuments()
        {
        }

        public ObservableCollection<string> Items { get; } = new ObservableCollection<string>();

        public static RecentDocuments GetInstance()
        {
            return instance ?? (instance = new RecentDocuments());
        }

        /// <summary>Reads the list from the configuration; open is how the product opens a document of it.</summary>
        public void Initialize(Action<string> open, int max)
        {
            this.open = open;
            this.max = max;
            Items.Clear();
            var section = AppController.GetInstance().Configuration.GetSection(SectionName);
            for (var i = 1; i <= max; i++)
            {
                // Keys run Document1 to DocumentN; empty values are skipped, so gaps in the stored
                // list close up.
                var path = section.ReadStringValue("Document" + i, "");
                if (path != "")
                    Items.Add(path);
            }
        }

        public void Add(string path)
        {
            // Removing first keeps each path once and moves a reopened path to the front.
            Items.Remove(path);
            Items.Insert(0, path);
            // With max 5 and six entries, the oldest at index 5 is dropped.
            while (Items.Count > max)
                Items.RemoveAt(max);
        }

        public void Open(string path)
        {
            // open is null until Initialize has run.
            open(path);
        }

        /// <summary>Writes the list into the configuration.</summary>
        public void Finish()
        {
            var section = AppController.GetInstance().Configuration.GetSection(SectionName);
            // Slots beyond the current list are deleted, so a shorter list leaves no older entries
            // behind.
            for (var i = 1; i <= max; i++)
            {
                if (i <= Items.Count)
                    section.WriteValue("Document" + i, Items[i - 1]);
                else
                    section.DeleteValue("Document" + i);
            }
        }
    }
}

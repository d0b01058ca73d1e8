/*
 * Upgrades an XML document from its stored file-format version toward a target version by chaining
 * update steps. Each concrete subclass in this assembly names a source and a destination version;
 * ExecuteAll finds them all by reflection on its first call and then applies them in sequence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.XPath;
using AlveFen.Common.Persistence.Xml;

namespace AlveFen.App.Zonemeter.Controller.Updates
{
	abstract class ZmtFileUpdate
	{
		/// <summary>
		/// Keyed by source version; two subclasses with the same source version make Add throw.
		/// </summary>
		private static Dictionary<Version, ZmtFileUpdate> updates;

		protected Version SourceVersion { get; set; }
		protected Version DestVersion { get; set; }

		public static bool ExecuteAll(ref XDocument document, Version destVersion)
		{
			if (updates == null)
			{
				updates = new Dictionary<Version, ZmtFileUpdate>();

				foreach (Type type in typeof(ZmtFileUpdate).Assembly.GetTypes().Where(t => !t.IsAbstract && typeof(ZmtFileUpdate).IsAssignableFrom(t)))
				{
					ZmtFileUpdate update = Activator.CreateInstance(type) as ZmtFileUpdate;

					updates.Add(update.SourceVersion, update);
				}
			}

			XDocumentEx.FFEFormat ffeFormat;
			if (!XDocumentEx.TryReadFFEFormat(document, out ffeFormat))
			{
				return false;
			}

			bool applied = false;
			ZmtFileUpdate versionUpdate;
			// Follows each step's DestVersion until destVersion is reached or no step exists for
			// the current version; a 1.0 file targeting 1.2 runs 1.0→1.1, then 1.1→1.2. The method
			// returns false when the format can't be read or no step ran.
			for (Version sourceVersion = ffeFormat.FileVersion; sourceVersion < destVersion && updates.TryGetValue(sourceVersion, out versionUpdate); sourceVersion = versionUpdate.DestVersion)
			{
				document = versionUpdate.Execute(document);
				applied = true;
			}

			return applied;
		}

		protected abstract XDocument Execute(XDocument document);
	}
}

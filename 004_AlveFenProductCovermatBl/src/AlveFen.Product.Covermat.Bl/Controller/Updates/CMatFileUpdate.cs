/*
 * Upgrades a loaded XML project file, step by step, to a target file version. Each non-abstract
 * subclass is one step from SourceVersion to DestVersion; ExecuteAll finds the steps by
 * reflection, chains them starting from the file's version and returns the resulting document
 * through the ref parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

using AlveFen.Common.Persistence.Xml;

namespace AlveFen.Product.Covermat.Controller.Updates
{
	internal abstract class CMatFileUpdate
	{
		private static Dictionary<Version, CMatFileUpdate> updates;

		protected abstract XDocument Execute(XDocument document);

		protected Version SourceVersion
		{
			get;
			set;
		}

		protected Version DestVersion
		{
			get;
			set;
		}

		public static bool ExecuteAll(ref XDocument document, Version destVersion)
		{
			// The registry is built on the first call only. Each step needs a parameterless
			// constructor that sets SourceVersion, and two steps with the same SourceVersion make
			// Add throw.
			if (updates == null)
			{
				updates = new Dictionary<Version, CMatFileUpdate>();

				var updateTypes = typeof(CMatFileUpdate).Assembly.GetTypes()
					.Where(t => !t.IsAbstract && typeof(CMatFileUpdate).IsAssignableFrom(t));

				foreach (Type updateType in updateTypes)
				{
					var update = Activator.CreateInstance(updateType) as CMatFileUpdate;
					updates.Add(update.SourceVersion, update);
				}
			}

			XDocumentEx.FFEFormat format;

			if (!document.TryReadFFEFormat(out format))
			{
				return false;
			}

			bool updateExecuted = false;
			var fileVersion = format.FileVersion;

			// Example: a 1.0 file with target 1.4 runs 1.0→1.1, 1.1→1.2, 1.2→1.3 and 1.3→1.4, then
			// stops because 1.4 is not below 1.4; a missing step also ends the chain.
			while ((fileVersion < destVersion) && updates.TryGetValue(fileVersion, out CMatFileUpdate update))
			{
				document = update.Execute(document);
				fileVersion = update.DestVersion;
				updateExecuted = true;
			}

			return updateExecuted;
		}
	}
}

/*
 * Holds a set of MvcCommand objects tied to one MvcContext and lets callers look them up by
 * category and key. A command can belong to only one set: adding it stamps this set on the command
 * and refreshes it, and changing the context refreshes every command again. Categories are
 * filtered views over the live command list, created on first request and cached by category and
 * key filter, so commands added later still appear in them. Commands can also be registered in
 * bulk through a public static Register method found by reflection.
 */
using AlveFen.FFrx.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace AlveFen.FFrx.Mvc
{
	public class MvcCommandSet : IEnumerable<MvcCommand>
	{
		private MvcContext context;

		private readonly List<MvcCommand> commands = new List<MvcCommand>();

		private readonly Dictionary<string, Category> categories = new Dictionary<string, Category>();

		public MvcCommandSet()
		{
		}

		public MvcCommandSet(MvcContext context)
			: this()
		{
			Context = context;
		}

		IEnumerator<MvcCommand> IEnumerable<MvcCommand>.GetEnumerator()
		{
			return commands.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return commands.GetEnumerator();
		}

		/// <summary>
		/// Setting the context re-runs Refresh on every command already added; commands added later
		/// are refreshed by Add instead.
		/// </summary>
		public MvcContext Context
		{
			get { return context; }
			set
			{
				context = value;
				foreach (var command in this)
					command.Refresh();
			}
		}

		/// <summary>
		/// The cache key joins category and key filter with '|', so ["Edit", "Copy;Paste"] and
		/// ["Edit", "Copy,Paste"] are separate Category objects even though they match the same
		/// commands. This lookup never returns null; an unknown category yields an empty view.
		/// </summary>
		public Category this[string category, string keys]
		{
			get
			{
				Category result;
				if (!categories.TryGetValue(category + "|" + keys, out result))
				{
					result = new Category(this, category, keys);
					categories.Add(category + "|" + keys, result);
				}
				return result;
			}
		}

		public Category this[string category]
		{
			get { return this[category, ""]; }
		}

		/// <summary>
		/// Adding a command already in this set does nothing, and one owned by another set throws.
		/// CommandSet is assigned before Refresh runs, so the command is already attached to this
		/// set while refreshing.
		/// </summary>
		public void Add(MvcCommand command)
		{
			if (commands.Contains(command)) return;
			if (command.CommandSet != null)
				throw new InvalidOperationException(string.Format("Command {0} is already assigned to a set!", command.ToString()));
			command.CommandSet = this;
			commands.Add(command);
			command.Refresh();
		}

		public bool TryFindCommand(string category, string key, out MvcCommand command)
		{
			// The category indexer always returns a Category, so the result depends on the key:
			// the first command in the category whose Key equals key is returned.
			if (this[category] != null && this[category][key] != null)
			{
				command = this[category][key];
				return true;
			}
			command = null;
			return false;
		}

		public bool TryFindCommand(string category, string key)
		{
			MvcCommand command;
			return TryFindCommand(category, key, out command);
		}

		public void RegisterCommands(Type type)
		{
			// Only a public static Register taking an MvcCommandSet is called, with this set as
			// argument; types without one are skipped.
			var register = type.GetMethod("Register", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public, new[] { typeof(MvcCommandSet) });
			if (register != null && register.GetParameters().Count() == 1 && typeof(MvcCommandSet).IsAssignableFrom(register.GetParameters().Single().ParameterType))
				register.Invoke(null, new object[] { this });
		}

		public void RegisterCommands(System.Reflection.Assembly assembly)
		{
			// Only types assignable to MvcCommand are asked to register themselves.
			foreach (var type in assembly.GetTypes().Where(t => typeof(MvcCommand).IsAssignableFrom(t)))
				RegisterCommands(type);
		}

		public class Category : IEnumerable<MvcCommand>
		{
			private readonly MvcCommandSet parent;

			private readonly string category;

			private List<string> keys;

			internal Category(MvcCommandSet parent, string category, string keys)
			{
				this.parent = parent;
				this.category = category;
				InitKeys(keys);
			}

			IEnumerator<MvcCommand> IEnumerable<MvcCommand>.GetEnumerator()
			{
				// Filters the parent's commands on every enumeration rather than keeping its own
				// list.
				return parent.Where(c => Match(c)).GetEnumerator();
			}

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return parent.Where(c => Match(c)).GetEnumerator();
			}

			public MvcCommand this[string key]
			{
				get
				{
					foreach (var command in this)
						if (command.Key == key)
							return command;
					return null;
				}
			}

			/// <summary>
			/// Keys are split on ',' or ';' and leading empty entries dropped, so "" becomes an
			/// empty list, which Match treats as any key in the category, while "a;b" gives [a, b].
			/// </summary>
			private void InitKeys(string keys)
			{
				this.keys = keys.Split(new char[] { ',', ';' }).ToList();
				while (this.keys.Count > 0 && string.IsNullOrEmpty(this.keys[0]))
					this.keys.RemoveAt(0);
			}

			private bool Match(MvcCommand command)
			{
				if (category != command.Category) return false;
				if (keys.Count > 0 && !keys.Contains(command.Key)) return false;
				return true;
			}
		}
	}
}

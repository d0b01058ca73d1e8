/*
 * Exercises MvcViewModel with a small observable room entity. AsDynamic reads the observable and
 * writes through to it, and injected getters and setters wrap values per property path. Named
 * child sets stay sorted and in step with add, refresh and remove notices, and navigation moves
 * between child view models. Each test builds its own view models and rooms, so they share no
 * state.
 */
using System.Collections.Generic;
using System.Linq;
using AlveFen.FFrx.Common.Attributes;
using AlveFen.FFrx.Common.Objects;
using AlveFen.FFrx.Mvc;
using Xunit;

namespace AlveFen.Common.Tests
{
    [Entity]
    public class MvcTestRoom : RichObservableObject
    {
        [Column]
        public string Name { get; internal set; }   // as the products' models: written through the view model

        /// <summary>
        /// Position is the sort key that ByPosition uses for the Rooms set.
        /// </summary>
        [Column]
        public int Position { get; set; }
    }

    public class MvcTestRoomViewModel : MvcViewModel
    {
        /// <summary>
        /// Lets the remove test see that OnDestroy ran when its child left the set.
        /// </summary>
        public bool Destroyed { get; private set; }

        protected override void OnDestroy()
        {
            Destroyed = true;
        }
    }

    /// <summary>
    /// Has no members; it serves only as a distinct type for NavigateChild to find.
    /// </summary>
    public class MvcTestOverviewViewModel : MvcViewModel
    {
    }

    public class MvcViewModelTests
    {
        /// <summary>
        /// Ordering for a child set, negative when x comes first; Hall (1) against Kitchen (2)
        /// gives -1, so Hall is placed first. dynamic lets any observable with a Position be
        /// compared.
        /// </summary>
        private static int ByPosition(dynamic x, dynamic y)
        {
            return x.Position - y.Position;
        }

        [Fact]
        public void AsDynamicShowsTheObservableAndWritesThrough()
        {
            var room = new MvcTestRoom { Name = "Kitchen" };
            var viewModel = new MvcViewModel { Observable = room };
            var changed = new List<string>();
            viewModel.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            Assert.Equal("Kitchen", (string)viewModel.AsDynamic.Name);
            // The write sets the room's Name and raises PropertyChanged once, with "Name".
            viewModel.AsDynamic.Name = "Hall";

            Assert.Equal("Hall", room.Name);
            Assert.Equal(new[] { "Name" }, changed);
        }

        [Fact]
        public void InjectedGetterAndSetterOverrideThePlainField()
        {
            var room = new MvcTestRoom { Name = "Kitchen" };
            var viewModel = new MvcViewModel { Observable = room };
            // The getter upper-cases and the setter prefixes "Big ": writing "hall" stores "Big
            // hall" in the room, and reading returns "BIG HALL".
            viewModel.RegisterValueInjection("Name", (p, v) => ((string)v).ToUpper(), (p, v) => "Big " + v);
            // A path of set name and property gives the children of Rooms a computed Label, here
            // "Bath" + " " + 2 = "Bath 2".
            viewModel.RegisterValueInjection("Rooms.Label", (p, v) => p.Name + " " + p.Position);
            viewModel.UpdateSet("Rooms", new[] { new MvcTestRoom { Name = "Bath", Position = 2 } });

            Assert.Equal("KITCHEN", (string)viewModel.AsDynamic.Name);
            viewModel["Name"] = "hall";
            Assert.Equal("Big hall", room.Name);
            Assert.Equal("BIG HALL", viewModel["Name"]);
            Assert.Equal("Bath 2", viewModel.GetChildren("Rooms")[0]["Label"]);
        }

        [Fact]
        public void UpdateKeepsTheNamedSetInStepWithTheObservables()
        {
            var viewModel = new MvcViewModel();
            var kitchen = new MvcTestRoom { Name = "Kitchen", Position = 2 };
            var hall = new MvcTestRoom { Name = "Hall", Position = 1 };
            // The set is fetched before any Update and checked after them, so it must be the live
            // collection the updates change.
            var rooms = viewModel.GetChildren("Rooms");

            // Kitchen (2) is added first and Hall (1) second, yet ByPosition puts Hall first.
            var child = viewModel.Update<MvcTestRoomViewModel>("Rooms", kitchen, MvcObservableStatus.Add, null, ByPosition);
            viewModel.Update<MvcTestRoomViewModel>("Rooms", hall, MvcObservableStatus.Add, null, ByPosition);
            Assert.Equal(new object[] { hall, kitchen }, rooms.Select(r => r.Observable));
            Assert.Same(viewModel, child.Parent);

            var changed = new List<string>();
            child.PropertyChanged += (s, e) => changed.Add(e.PropertyName);
            Assert.Equal("Kitchen", (string)child.AsDynamic.Name);
            kitchen.Name = "Cellar";
            kitchen.Position = 0;
            // This Refresh passes no comparison, yet kitchen, now at Position 0, moves before
            // hall: the order given at the Add calls is kept.
            viewModel.Update<MvcTestRoomViewModel>("Rooms", kitchen, MvcObservableStatus.Refresh, null);
            Assert.Contains("Name", changed);
            Assert.Equal(new object[] { kitchen, hall }, rooms.Select(r => r.Observable));

            // Remove returns the child it took out of the set, and that child is destroyed.
            Assert.Same(child, viewModel.Update<MvcTestRoomViewModel>("Rooms", kitchen, MvcObservableStatus.Remove, null));
            Assert.Equal(new object[] { hall }, rooms.Select(r => r.Observable));
            Assert.True(child.Destroyed);
        }

        [Fact]
        public void NavigationGoesToChildrenAndBack()
        {
            var project = new MvcViewModel();
            project.UpdateSingle<MvcTestOverviewViewModel>("Overview");
            project.Update<MvcTestRoomViewModel>("Rooms", new MvcTestRoom(), MvcObservableStatus.Add, null);
            var navigation = new MvcViewModelNavigation(project);

            Assert.True(navigation.NavigateChild(typeof(MvcTestOverviewViewModel)));
            Assert.True(navigation.NavigateChild(typeof(MvcTestRoomViewModel)));
            Assert.IsType<MvcTestRoomViewModel>(navigation.Current);
            Assert.True(navigation.NavigateBack());
            Assert.IsType<MvcTestOverviewViewModel>(navigation.Current);
            // Only one step back is allowed here: from the room back to the overview succeeds, and
            // a further step to the project is refused.
            Assert.False(navigation.NavigateBack());
        }
    }
}

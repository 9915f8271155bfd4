/*
 * Shows a UserListViewDesktop fed by a FakeLoginManager that holds two remembered users, ids 101
 * and 102, then clicks its pages. The constructor registers the manager and a messenger with IoC
 * before the list is created, then sizes the list and runs three frames. Each user is a page, read
 * back through User in the order the users were added. Each test wires UserSelected, UserRemoved
 * and LastItemRemoved to record what the list reports. The manager's Forgotten list shows which
 * ids reached RemoveRememberMe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using PeldaRia.UI;
using Sydenor.Backend.Login;
using Sydenor.Backend.User;
using Sydenor.Tests.Api;
using Sydenor.UI.Login.User;
using UnityEngine;
using UnityEngine.Headless;
using Xunit;

namespace Sydenor.Tests.Login
{
    /// <summary>The login screen's list of the users remembered on this computer.</summary>
    [Collection("IoC")]
    public class UserListViewTests : IDisposable
    {
        private readonly FakeLoginManager loginManager = new FakeLoginManager();
        private readonly List<GameObject> shown = new List<GameObject>();
        private readonly UserListViewBase list;

        public UserListViewTests()
        {
            PlayerLoop.BindToCurrentThread();
            loginManager.RememberedUsers.Add(new UserData { Id = 101, Username = "anna.rider", Career = new UserCareerData() });
            loginManager.RememberedUsers.Add(new UserData { Id = 102, Username = "ben.climber", Career = new UserCareerData() });
            var services = new Dictionary<Type, object> { { typeof(IEventAggregator), new RecordingMessenger() }, { typeof(ILoginManager), loginManager } };
            IoC.GetInstance = (type, key) => services.TryGetValue(type, out var service) ? service : null;

            shown.Add(new GameObject("EventSystem", typeof(UnityEngine.EventSystems.EventSystem)));
            list = UIRect.Create<UserListViewDesktop>();
            shown.Add(list.gameObject);
            list.Size = new Vector2(580, 126);
            for (int i = 0; i < 3; i++) PlayerLoop.RunFrame();
        }

        public void Dispose()
        {
            shown.ForEach(go => UnityEngine.Object.Destroy(go));
            PlayerLoop.RunFrame();
        }

        /// <summary>
        /// Casts each page to UserView, so every page of this list is expected to be a user view.
        /// </summary>
        private UserView User(int index) => (UserView) list.GetPage(index);

        [Fact]
        public void TheRememberedUsersAreListedAndAClickedOneIsChosen()
        {
            var chosen = new List<int>();
            list.UserSelected = chosen.Add;

            // Two remembered users give two pages, and a click on the second chooses its id, 102.
            Assert.Equal(2, list.PageCount);
            Assert.Equal(new[] { "anna.rider", "ben.climber" }, Enumerable.Range(0, 2).Select(i => User(i).GetComponentsInChildren<UILabel>().First(l => l.name == "nameLabel").Text));
            Assert.True(UserInput.Click(User(1).gameObject));
            Assert.Equal(new[] { 102 }, chosen);
        }

        [Fact]
        public void InManageModeUsersAreRemovedAndForgottenNotChosen()
        {
            var chosen = new List<int>();
            var removed = new List<int>();
            int lastRemoved = 0;
            list.UserSelected = chosen.Add;
            list.UserRemoved = removed.Add;
            list.LastItemRemoved = () => lastRemoved++;
            // One frame runs after manage mode is switched on, before any click is made.
            list.SetManageMode(true);
            PlayerLoop.RunFrame();

            // In manage mode this click on the user must not choose it; the empty chosen list at
            // the end checks that.
            UserInput.Click(User(0).gameObject);
            // Removing the first user moves the second to index 0, so the same index is clicked
            // again. LastItemRemoved stays at 0 until the list is empty and is then raised once.
            Assert.True(UserInput.Click(User(0).Avatar.RemoveButton.gameObject));
            PlayerLoop.RunFrame();
            Assert.Equal(1, list.PageCount);
            Assert.Equal(0, lastRemoved);
            Assert.True(UserInput.Click(User(0).Avatar.RemoveButton.gameObject));

            Assert.Empty(chosen);
            // Each removal is reported through UserRemoved and also reaches RemoveRememberMe on
            // the login manager, in the same order.
            Assert.Equal(new[] { 101, 102 }, removed);
            Assert.Equal(new[] { 101, 102 }, loginManager.Forgotten);
            Assert.Equal(0, list.PageCount);
            Assert.Equal(1, lastRemoved);
        }
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

namespace Echo
{
    /// <summary>
    /// Menu of Echo Create. A screen may add exit checks; while one of them says no, the open page
    /// stays and the default popup tells why.
    /// </summary>
    public class CreateMenuManager : MenuManager<CreateMenuPage>
    {
        [Header("Header Items")]
        [SerializeField] private GameObject _menuButton;
        [SerializeField] private GameObject _organisationLogo;
        [SerializeField] private GameObject _echoMainTitle;

        /// <summary>
        /// Checks stay until ResetExitConditionCheck clears them all; a check added twice runs
        /// twice.
        /// </summary>
        private readonly List<Func<MenuExitConditionData>> _exitConditionChecks = new List<Func<MenuExitConditionData>>();

        public void AddExitConditionCheck(Func<MenuExitConditionData> check)
        {
            _exitConditionChecks.Add(check);
        }

        public void ResetExitConditionCheck()
        {
            _exitConditionChecks.Clear();
        }

        protected override bool CanLeavePage()
        {
            // Checks run in the order they were added; the first refusal stops the rest, so only
            // its popup shows.
            foreach (Func<MenuExitConditionData> check in _exitConditionChecks)
            {
                MenuExitConditionData condition = check();
                if (!condition.canExit)
                {
                    // Without a popup the page still stays; the user just sees no reason.
                    if (defaultPopup != null)
                    {
                        defaultPopup.OpenWithLocalizedText(condition.popupTitle, condition.popupText, false);
                    }

                    return false;
                }
            }

            return true;
        }

        protected override void ShowHeader(CreateMenuPage page)
        {
            ShowHeaderItem(_menuButton, page.showMenuButton);
            ShowHeaderItem(_organisationLogo, page.showOrganisationLogo);
            ShowHeaderItem(_echoMainTitle, page.showEchoMainTitle);
        }
    }
}

/*
 * Describes a menu screen: whether it shows a top bar, a bottom ad, a back button and a hamburger
 * button, the handlers for those two buttons, and its location text.
 */
namespace Flow {
    using UnityEngine;

    public interface IMenu
    {
        bool HasTop { get; }
        bool HasBottomAd { get; } //Optimally without repercussions.
        bool HasBackButton { get; }
        bool HasHamburgerButton { get; }
        void OnBackButtonClick ();
        void OnHamburgerButtonClick ();
        string LocationText { get; }
    }
}

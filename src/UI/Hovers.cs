/*
 * Draws hover tooltips for units with Unity's immediate-mode GUI, so each method must run inside
 * an OnGUI call. Each method projects the unit's world position to screen space and flips y,
 * because GUI coordinates start at the top left while screen points start at the bottom left. It
 * then lays out labels in an area around that point. DrawOwnedNode also shows anchor, burst and
 * range-upgrade buttons. After a click, a static flag and timestamp swap the button for a label
 * until the block time runs out. On Repaint events the method compares the last laid-out rect with
 * the mouse to raise hover start and end callbacks once per change. All of this state is static,
 * so it is shared by whichever node is drawn.
 */
using UnityEngine;
using System;
using Util;

namespace UI
{
	public static class Hovers
	{
		// This allows us to reset permenantly shown tooltips after pressing
		// the tooltip button. Otherwise we have to hide and display the hover
		// info again
		public const float AfterAnchorButtonBlockTime = .15f;
		public const float AfterUpgradeButtonBlockTime = .15f;
		/// <summary>
		/// Seconds the burst button stays replaced by "Bursting..." after a click; the anchor and
		/// upgrade blocks both last .15 seconds.
		/// </summary>
		public const float AfterBurstButtonBlockTime = 1f;

		/// <summary>
		/// Each flag is set by a click on its button and cleared once the matching block time has
		/// passed since the timestamp below it.
		/// </summary>
		private static bool justUpgradedRange;
		private static bool justBursted;
		private static bool justAnchored;
		private static float justUpgradedRangeTimer;
		private static float justBurstedTimer;
		private static float justAnchoredTimer;

		/// <summary>
		/// These remember whether the mouse was over each button on the previous Repaint, so the
		/// start and end callbacks fire only on changes.
		/// </summary>
		private static bool wasHoveringUpgradeButton;
		private static bool wasHoveringBurstButton;
		private static bool wasHoveringAnchorButton;

		public static Rect GetRect(Vector2 screenPos)
		{
			// With a screen point of (500, 300) on a 1080-pixel-high screen, the area starts at
			// (400, 680), 100 pixels left of and above the unit.
			return new Rect(screenPos.x - 100f, Screen.height - screenPos.y - 100f, GameConstants.HoverUIWidth, GameConstants.HoverUIHeight);
		}

		public static void DrawFood(Food hoveredUnit)
		{
			Vector3 screenPos = Camera.main.WorldToScreenPoint(hoveredUnit.Position);
			// Makes a 128 by 128 area centred on the unit. The fixed-height vertical group with a
			// flexible space on each side centres the label vertically.
			Rect areaRect = new Rect(screenPos.x - 64f, Screen.height - screenPos.y - 64f, 128f, 128f);
			GUILayout.BeginArea(areaRect);
			// The explicit height gives the flexible spaces room to fill; without it the group
			// shrinks to the label.
			GUILayout.BeginVertical(GUILayout.Height(areaRect.height));
			GUILayout.FlexibleSpace();
			GUILayout.Label(hoveredUnit.Energy.ToString());
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			GUILayout.EndArea();
		}

		public static void DrawPowerup(Powerup hoveredUnit)
		{
			Vector3 screenPos = Camera.main.WorldToScreenPoint(hoveredUnit.Position);
			Rect areaRect = new Rect(screenPos.x - 64f, Screen.height - screenPos.y - 64f, 128f, 128f);
			GUILayout.BeginArea(areaRect);
			GUILayout.BeginVertical(GUILayout.Height(areaRect.height));
			GUILayout.FlexibleSpace();
			GUILayout.Label(hoveredUnit.Description);
			GUILayout.FlexibleSpace();
			GUILayout.EndVertical();
			GUILayout.EndArea();
		}

		/// <summary>
		/// Every callback may be null and is then skipped; non-null callbacks receive the drawn
		/// node. A button reports a click only on the event that completes it, so the click
		/// handlers run once per click.
		/// </summary>
		public static void DrawOwnedNode(Node lastHoveredUnit, Action<Node> onBurstButtonClick, Action<Node> onRangeUpgradeButtonClick, Action<Node> onAnchorButtonClick, Action<Node> onUpgradeHoverStart, Action<Node> onUpgradeHoverEnd, Action<Node> onBurstHoverStart, Action<Node> onBurstHoverEnd, Action<Node> onAnchorHoverStart, Action<Node> onAnchorHoverEnd) {
			GUILayout.BeginArea (GetRect (Camera.main.WorldToScreenPoint (lastHoveredUnit.Position)));
			GUILayout.BeginVertical ();

			// When the node is an anchor or was just anchored, an empty label holds the button's
			// slot, so the hover check below measures that label instead.
			if (lastHoveredUnit.DisplayAnchorAtOrAnchorButton) {
				if (justAnchored || lastHoveredUnit.IsAnchor) {
					GUILayout.Label ("");
					if (Time.time - justAnchoredTimer > AfterAnchorButtonBlockTime) {
						justAnchored = false;
					}
				} else if (!lastHoveredUnit.CanAnchor) {
					GUILayout.Label ("");
					// Clears justAnchored once the block time has run out and leaves false
					// unchanged, the same rule as the branch above in one expression.
					justAnchored &= (Time.time - justAnchoredTimer <= AfterAnchorButtonBlockTime);
				} else if (GUILayout.Button ("Anchor")) {
					if (onAnchorButtonClick != null) {
						onAnchorButtonClick (lastHoveredUnit);
					}
					justAnchored = true;
					justAnchoredTimer = Time.time;
				}
				// GUILayoutUtility.GetLastRect only gives the real rect during Repaint, so hover
				// changes are checked only then.
				if (Event.current.type == EventType.Repaint) {
					// Catch button hovering events
					if (!justAnchored && GUILayoutUtility.GetLastRect ().Contains (Event.current.mousePosition)) {
						if (!wasHoveringAnchorButton) {
							wasHoveringAnchorButton = true;
							if (onAnchorHoverStart != null) {
								onAnchorHoverStart (lastHoveredUnit);
							}
						}
					} else if (wasHoveringAnchorButton) {
						wasHoveringAnchorButton = false;
						if (onAnchorHoverEnd != null) {
							onAnchorHoverEnd (lastHoveredUnit);
						}
					}
				}
			}

			if (lastHoveredUnit.CanBurst) {
				// Example: a click at t=10.0 shows "Bursting..." until the first GUI event after
				// t=11.0, or for longer while the node reports IsBursting.
				if (justBursted || lastHoveredUnit.IsBursting) {
					GUILayout.Label ("Bursting...");
					if (Time.time - justBurstedTimer > AfterBurstButtonBlockTime) {
						justBursted = false;
					}
				} else if (GUILayout.Button ("Burst")) {
					if (onBurstButtonClick != null) {
						onBurstButtonClick (lastHoveredUnit);
					}
					justBursted = true;
					justBurstedTimer = Time.time;
				}
				if (Event.current.type == EventType.Repaint) {
					// Catch button hovering events
					if (!justBursted && GUILayoutUtility.GetLastRect ().Contains (Event.current.mousePosition)) {
						if (!wasHoveringBurstButton) {
							wasHoveringBurstButton = true;
							if (onBurstHoverStart != null) {
								onBurstHoverStart (lastHoveredUnit);
							}
						}
					} else if (wasHoveringBurstButton) {
						wasHoveringBurstButton = false;
						if (onBurstHoverEnd != null) {
							onBurstHoverEnd (lastHoveredUnit);
						}
					}
				}
			}

			// The two flexible spaces centre the node text between the buttons above and the range
			// section below.
			GUILayout.FlexibleSpace ();
			GUILayout.Label (BasicNodeText(lastHoveredUnit));
			GUILayout.FlexibleSpace ();

			// Leeching nodes show no range line or upgrade controls.
			if (!lastHoveredUnit.IsLeeching) {
				GUILayout.Label (lastHoveredUnit.RangeLevelText);
				if (lastHoveredUnit.CanUpgradeRange) {
					if (justUpgradedRange) {
						GUILayout.Label ("Upgrading...");
						if (Time.time - justUpgradedRangeTimer > AfterUpgradeButtonBlockTime) {
							justUpgradedRange = false;
						}
					} else if (GUILayout.Button ("Upgrade (" + lastHoveredUnit.RangeUpgradeCost + ")")) {
						// Ends the hover on the click event itself, before the click callback
						// runs, rather than waiting for the next Repaint.
						if (wasHoveringUpgradeButton) {
							wasHoveringUpgradeButton = false;
							if (onUpgradeHoverEnd != null) {
								onUpgradeHoverEnd (lastHoveredUnit);
							}
						}
						// We want to hide the upgrade button because it's annoying to have
						// it follow your cursor at spawn
						if (onRangeUpgradeButtonClick != null) {
							onRangeUpgradeButtonClick(lastHoveredUnit);
						}
						justUpgradedRange = true;
						justUpgradedRangeTimer = Time.time;
					}
					if (Event.current.type == EventType.Repaint) {
						// Catch button hovering events
						if (!justUpgradedRange && GUILayoutUtility.GetLastRect ().Contains (Event.current.mousePosition)) {
							if (!wasHoveringUpgradeButton) {
								wasHoveringUpgradeButton = true;
								if (onUpgradeHoverStart != null) {
									onUpgradeHoverStart (lastHoveredUnit);
								}
							}
						} else if (wasHoveringUpgradeButton) {
							wasHoveringUpgradeButton = false;
							if (onUpgradeHoverEnd != null) {
								onUpgradeHoverEnd (lastHoveredUnit);
							}
						}
					}
				} else if (!lastHoveredUnit.IsAnchor) {
					if (!lastHoveredUnit.RangeIsMaxed) {
						GUILayout.Label ("Upgrade at " + lastHoveredUnit.RangeUpgradeCost);
					} else {
						GUILayout.Label ("Maxed");
					}
				}
			}
			GUILayout.FlexibleSpace ();
			GUILayout.EndVertical ();
			GUILayout.EndArea ();
		}

		public static void DrawOtherNode(Node hoveredUnit) {
			Vector3 screenPos = Camera.main.WorldToScreenPoint (hoveredUnit.Position);
			// Nodes drawn here get a larger 256-pixel area with text only. No buttons are drawn
			// and no static state is touched.
			Rect areaRect = new Rect (screenPos.x - 128f,Screen.height-screenPos.y-128f,256f,256f);
			GUILayout.BeginArea (areaRect);
			GUILayout.BeginVertical(GUILayout.Height(areaRect.height));
			GUILayout.FlexibleSpace ();
			GUILayout.Label (BasicNodeText(hoveredUnit));
			GUILayout.Label(hoveredUnit.RangeLevelText);
			GUILayout.FlexibleSpace ();
			GUILayout.EndVertical();
			GUILayout.EndArea ();
		}

		/// <summary>
		/// Spawning nodes show nothing but their energy.
		/// </summary>
		public static void DrawSpawningNode(Node spawningNode) {
			Vector3 screenPos = Camera.main.WorldToScreenPoint (spawningNode.Position);
			Rect areaRect = new Rect (screenPos.x - 128f,Screen.height-screenPos.y-128f,256f,256f);
			GUILayout.BeginArea (areaRect);
			GUILayout.BeginVertical(GUILayout.Height(areaRect.height));
			GUILayout.FlexibleSpace ();
			GUILayout.Label (spawningNode.Energy.ToString());
			GUILayout.FlexibleSpace ();
			GUILayout.EndVertical();
			GUILayout.EndArea ();
		}

		/// <summary>
		/// Builds the multi-line text: the owner's name first, then one extra line for each status
		/// that applies.
		/// </summary>
		private static string BasicNodeText(Node node) {
			// If the node belongs to someone they want their name on it!
			string text = node.Fungi.PlayerName;
			if (node.IsBursting) {
				text += "\nBursting...";
			}
			if (node.IsLeeched) {
				text += "\nLeeched by " + node.LeechedBy.Fungi.PlayerName;
			}
			if (node.IsLeeching) {
				// The source's energy is put in brackets, e.g. "(25)".
				string energyString = "(" + node.LeechingFrom.Energy.ToString () + ")";
				// Normal nodes also leech from each other and people want to know that too!
				if (node.LeechingFrom is Node) {
					text += "\nLeeching " + node.LeechingFrom.UnitName + " " + energyString;
				} else {
					text += "\nLeeching " + node.LeechingFrom.UnitName + " " + energyString;
				}
			}

			// A node with 0 energy or less gets no energy line. A full node shows "FULL" instead
			// of its number, so a node with 40 energy that is not full ends with "\n40".
			if (node.Energy > 0) {
				text += "\n" + (node.IsFull ? "FULL" : node.Energy.ToString());
			}

			return text;
		}
	}
}

/*
 * Analyses a graph of Node objects joined by Axon edges, where IsAnchor nodes form clusters and
 * non-anchor nodes act as roots. The searches recurse and share HashSet arguments between calls.
 * Most of these sets hold axon keys, but AllLinkedAnchorNodes holds node keys. The enumerators
 * gather a cluster and its roots so that SetAffectedAnchorBalances can mark each cluster node 1 or
 * -1.
 */
using System.Collections.Generic;


public static class AnchorUtil {

   /// <summary>
   /// Adds to linkedAxonsToCrossed the keys of axons reachable through nodes whose HasOrIsRoot
   /// check, given the crossed keys, is false. The set also marks visits, so each axon is added
   /// once and cycles end.
   /// </summary>
   public static void GetDisappearing(Node startNode, HashSet<int> linkedAxonsToCrossed, HashSet<int> axonsThatAreCrossed) {
      foreach (var axon in startNode.Axons) {
         if (!linkedAxonsToCrossed.Contains(axon.Key) && !startNode.HasOrIsRoot(axonsThatAreCrossed)) {
            linkedAxonsToCrossed.Add(axon.Key);
            if (axon.From != startNode && !axon.From.HasOrIsRoot(axonsThatAreCrossed)) GetDisappearing(axon.From, linkedAxonsToCrossed, axonsThatAreCrossed);
            if (axon.To != startNode && !axon.To.HasOrIsRoot(axonsThatAreCrossed)) GetDisappearing(axon.To, linkedAxonsToCrossed, axonsThatAreCrossed);
         }             
      }
   }


   /// <summary>
   /// Marks every axon of start before recursing, so the walk can't return along one of start's own
   /// axons; then, through nodes passing anchorTest, looks for an unused axon touching compareWith.
   /// </summary>
   public static bool TraverseAnchorLoop(bool startNodeWillBecomeAnchor, Node compareWith, Node start, HashSet<int> traversed=null) {
      // With startNodeWillBecomeAnchor, compareWith passes as an anchor before its flag is set.
      var anchorTest = startNodeWillBecomeAnchor
         ? new System.Func<Node, bool>(node => node == compareWith || node.IsAnchor)
         : new System.Func<Node, bool>(node =>  node.IsAnchor);

      if (traversed == null) {
         traversed = new HashSet<int>();
         foreach (var axon in start.Axons) {
            traversed.Add(axon.Key);
            if (start != axon.From && anchorTest(axon.From) && TraverseAnchorLoop(startNodeWillBecomeAnchor, compareWith, axon.From, traversed)) return true;
            if (start != axon.To && anchorTest(axon.To) && TraverseAnchorLoop(startNodeWillBecomeAnchor, compareWith, axon.To, traversed)) return true;
         }
      }

      foreach (var axon in start.Axons) {
         if (!traversed.Contains(axon.Key)) {
            traversed.Add(axon.Key);
            // Any unused axon of compareWith itself satisfies this, so reaching compareWith with
            // one left is enough.
            if ((axon.From == compareWith && anchorTest(axon.From)) || (axon.To == compareWith && anchorTest(axon.To))) return true;
            if (start != axon.From && anchorTest(axon.From) && TraverseAnchorLoop(startNodeWillBecomeAnchor, compareWith, axon.From, traversed)) return true;
            if (start != axon.To && anchorTest(axon.To) && TraverseAnchorLoop(startNodeWillBecomeAnchor, compareWith, axon.To, traversed)) return true;
         }
      }
      return false;
   }


   public static bool HasOrIsRoot(Node node) {
      return HasOrIsRoot(node, new HashSet<int>());
   }

   public static bool HasOrIsRoot(Node node, HashSet<int> considerGone, HashSet<int> traversedAxons=null) {
      return HasOrIsRoot(node, -1, considerGone, traversedAxons);
   }

   /// <summary>
   /// True if node is non-anchor, or if an anchor path over axons outside considerGone and
   /// traversedAxons reaches one; the node keyed ignoreSelfNodeKey is judged only through its
   /// links.
   /// </summary>
   public static bool HasOrIsRoot(Node node, int ignoreSelfNodeKey, HashSet<int> considerGone, HashSet<int> traversedAxons=null) {
      if (node.Key != ignoreSelfNodeKey && !node.IsAnchor) return true; // trivial
      if(traversedAxons==null) traversedAxons = new HashSet<int>();

      foreach (var axon in node.Axons) {
         if (!traversedAxons.Contains(axon.Key) && !considerGone.Contains(axon.Key)) {
            traversedAxons.Add(axon.Key);
            if (HasOrIsRoot(axon.From, ignoreSelfNodeKey, considerGone, traversedAxons)) return true;
            if (HasOrIsRoot(axon.To, ignoreSelfNodeKey, considerGone, traversedAxons)) return true;
         }
      }
      return false;
   }




   /// <summary>
   /// Lazily yields each anchor reachable through anchors once; a non-anchor startNode yields
   /// nothing.
   /// </summary>
   public static IEnumerable<Node> AllLinkedAnchorNodes(Node startNode, HashSet<int> traversed=null) {
      if (traversed == null) traversed = new HashSet<int>();
      if (!startNode.IsAnchor) yield break;
      if (!traversed.Contains(startNode.Key)) {
         yield return startNode;
         traversed.Add(startNode.Key);
      }


      foreach (var axon in startNode.Axons) {
         if(axon.To.IsAnchor && !traversed.Contains(axon.To.Key))
            foreach (var node in AllLinkedAnchorNodes(axon.To, traversed))                 
               yield return node;

         if (axon.From.IsAnchor && !traversed.Contains(axon.From.Key))
            foreach (var node in AllLinkedAnchorNodes(axon.From, traversed))               
               yield return node;
      }
   }

   /// <summary>
   /// The continue gives at most one result per axon, so a node linked twice appears twice.
   /// </summary>
   public static IEnumerable<Node> DirectRoots(Node node) {
      foreach (var axon in node.Axons) {
         if (axon.From != node && !axon.From.IsAnchor) { yield return axon.From; continue; }
         if (axon.To != node && !axon.To.IsAnchor) { yield return axon.To; continue; }
      }
   }

   /// <summary>
   /// Distinct non-anchor neighbours of the whole cluster, deduplicated by key.
   /// </summary>
   public static IEnumerable<Node> Roots(Node anchorNode) {
      var traversed = new HashSet<int>();
      var all = AllLinkedAnchorNodes(anchorNode, null);
      foreach (var linkedAnchor in all) {
         foreach (var root in DirectRoots(linkedAnchor)) {
            if (!traversed.Contains(root.Key)) {
               traversed.Add(root.Key);
               yield return root;
            }
         }
      }
   }

   public static IEnumerable<Node> DirectlyConnectedAnchorsToRoot(Node root) {
      foreach (var axon in root.Axons) {
         // The From end is preferred when both ends are anchors.
         if (axon.IsAnchor && !axon.IsReturningToPoolOrInPool) {
            yield return axon.From.IsAnchor ? axon.From : axon.To;
         }
      }
   }

   /// <summary>
   /// Example: root balances -2 then 0 stop at the second, so the cluster gets 1; no non-negative
   /// root, or no roots, gives -1.
   /// </summary>
   public static void SetAffectedAnchorBalances(Node node) {
      foreach (var connectedAnchor in DirectlyConnectedAnchorsToRoot(node)) {
         bool balanceBeenSet = false;
         foreach (var root in Roots(connectedAnchor)) {
            root.CalcBalance();
            if (root.StraightBalance >= 0) {balanceBeenSet = true; break;}
         }
         foreach (var connectedBracePart in AllLinkedAnchorNodes(connectedAnchor)) {
            connectedBracePart.StraightBalance = balanceBeenSet ? 1 : -1;
         }
      }
   }


   public static void SetAffectedAnchorBalances(Axon axon) {
      SetAffectedAnchorBalances(axon.From);
      SetAffectedAnchorBalances(axon.To);
   }
   
   
}

/*
 * Fetches the list of game server regions, orders it by closeness to the device's time zone and
 * caches it in a static list. The chosen region's name is stored in PlayerPrefs. The index and
 * name getters look that name up in the cache, so they only give real answers after a fetch has
 * succeeded.
 */
using System;
using System.Collections.Generic;
using Monolith.GameLiftClientAPI;
using UnityEngine;

public class RegionRetreiver {

  private static List<GetRegionsResponse.Region> cachedRegions;

  public static void Init() {
    // Prefetches with no callback so later calls can be served from the cache.
    GetAndCacheRegionsSorted(null);
  }

  /// <summary>
  /// With a cache the callback runs at once; otherwise it runs when the request answers. A failed
  /// request hands over an empty list and caches nothing, so the next call tries again.
  /// </summary>
  public static void GetAndCacheRegionsSorted(Action<List<GetRegionsResponse.Region>> callback) {
    if (cachedRegions != null) {
      callback?.Invoke(cachedRegions);
      return;
    }

    var request = new GetRegionsRequest();
    request.Send(
      (string err) => {
        FungiLogger.LogGlobalError("Error retreiving regions...");
        callback?.Invoke(new List<GetRegionsResponse.Region>(0));
      },
      (GetRegionsResponse response) => {
        cachedRegions = SortRegions(response.regions);
        callback?.Invoke(cachedRegions);
      }
    );
  }

  public static void GetNextBestRegion(string current, Action<string> callback) {
    GetAndCacheRegionsSorted((List<GetRegionsResponse.Region> regions) => {
      if (regions.Count == 0) {
        callback.Invoke(null);
        return;
      }
        int currInd = -1;
        for (int i = 0; i < regions.Count; i++) {
          if (regions[i].name == current) {
            currInd = i;
            break;
          }
        }
        // A current name that isn't found gives -1, so the best region, index 0, comes next, and
        // the last region wraps to 0. Example: [A, B, C] with current C gives A; a lone region
        // equal to current gives null.
        int nextInd = (currInd + 1) % regions.Count;
        callback.Invoke(regions[nextInd].name != current ? regions[nextInd].name : null);
    });
  }

  public static int GetCurrentRegionIndex() {
    if (cachedRegions == null) {
      return -1;
    }
    string currRegion = PlayerPrefs.GetString("CurrentRegion");
    for (int i = 0; i < cachedRegions.Count; i++) {
      if (currRegion == cachedRegions[i].name) {
        return i;
      }
    }
    // A stored name missing from the cache falls back to the best region.
    return 0;
  }

  public static string GetCurrentRegionName() {
    if (GetCurrentRegionIndex() == -1) {
      return string.Empty;
    }
    return cachedRegions[GetCurrentRegionIndex()].name;
  }

  private static List<GetRegionsResponse.Region> SortRegions(List<GetRegionsResponse.Region> regions) {
    TimeZoneInfo localZone = TimeZoneInfo.Local;
    // Sorts in place by the distance in minutes between the device's standard UTC offset and each
    // region's offset. Example: at +60, offsets 0 and 180 give distances 60 and 120, so the first
    // comes first.
    regions.Sort(delegate(GetRegionsResponse.Region a, GetRegionsResponse.Region b) {
      if (Mathf.Abs((int)localZone.BaseUtcOffset.TotalMinutes - a.offset) >
          Math.Abs((int)localZone.BaseUtcOffset.TotalMinutes - b.offset)) {
        return 1;
      } else if (Mathf.Abs((int)localZone.BaseUtcOffset.TotalMinutes - a.offset) <
                 Math.Abs((int)localZone.BaseUtcOffset.TotalMinutes - b.offset)) {
         return -1;
      } else {
        return 0;
      }
    });
    return regions;
  }

  public static void SetRegion(int index) {
    // An index of -1 forgets the stored choice instead of indexing the cache.
    if (index == -1) {
      PlayerPrefs.DeleteKey("CurrentRegion");
      PlayerPrefs.Save();
      return;
    }
    PlayerPrefs.SetString("CurrentRegion", cachedRegions[index].name);
    PlayerPrefs.Save();
  }

  public static void SetRegion(string regionName) {
    PlayerPrefs.SetString("CurrentRegion", regionName);
    PlayerPrefs.Save();
  }
}

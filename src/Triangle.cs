/*
 * A food unit flagged as a triangle, with category key -2 and an empty name; Awake caches its core
 * renderer as SharedRenderer.
 */
using UnityEngine;

public class Triangle : Food {
    
    public override bool IsTriangle {
        get {
            return true;
        }
    }

    void Awake() {
        SharedRenderer = GetComponent<FoodCoreRenderer>();
    }
    
    public override int CategoryKey {
        get {
            return -2;
        }
    }
    
    public override string UnitName {
        get {
            return string.Empty;
        }
    }
}

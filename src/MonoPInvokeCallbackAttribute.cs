/*
 * Attribute whose constructor takes a Type and stores nothing.
 */
using UnityEngine;
using System;
public sealed class MonoPInvokeCallbackAttribute : Attribute {
   public MonoPInvokeCallbackAttribute(Type type) { }
}

/*
 * Shared utilities: cloning prefabs under one persistent inactive holder, fluent extensions that
 * add components, and guards that turn failed checks into an ElementException carrying an element
 * index. Another helper wraps any exception thrown by an action in a FieldException. RemoveClone
 * trims the suffix Unity appends to instantiated names.
 */
using System;
using UnityEngine;

namespace DemomanEnforcer;

public static class Helpers
{
    /// <summary>
    /// Created lazily on first use. Unity's overloaded bool test also recreates it if the holder
    /// was destroyed.
    /// </summary>
    private static GameObject? prefabHolder;

    public static GameObject ClonePrefab(GameObject gameObject)
    {
        if (!prefabHolder)
        {
            prefabHolder = new("PrefabHolder");
            UnityEngine.Object.DontDestroyOnLoad(prefabHolder);
            prefabHolder.SetActive(false);
        }
        var clone = UnityEngine.Object.Instantiate(gameObject, prefabHolder.transform);
        // RemoveClone travels with the clone, so copies later instantiated from it strip their own
        // suffix in Awake. This clone's name is reset directly on the next line.
        clone.AddComponent<RemoveClone>();
        clone.name = gameObject.name;
        return clone;
    }

    /// <summary>
    /// Returns the child and also hands it out through the out parameter, so a caller can both
    /// capture it and keep chaining.
    /// </summary>
    public static Transform GetChild(this Transform transform, int index, out Transform child)
    {
        return child = transform.GetChild(index);
    }

    public static GameObject WithComponent<T>(this GameObject gameObject, Action<T>? modifier = null) where T : Component
    {
        var component = gameObject.AddComponent<T>();
        modifier?.Invoke(component);
        return gameObject;
    }

    public static GameObject WithTryComponent<T>(this GameObject gameObject, Action<T>? modifier = null) where T : Component
    {
        // Skips when the object is destroyed or null, or already has a T. The modifier runs only
        // on a newly added component.
        if (gameObject && !gameObject.GetComponent<T>())
        {
            var component = gameObject.AddComponent<T>();
            modifier?.Invoke(component);
        }
        return gameObject;
    }

    public static T ThrowIfEquals<T>(int index, string message, T value, T expected) where T : Enum
    {
        if (value.Equals(expected))
            throw new ElementException(index, message);
        return value;
    }

    public static T ThrowIfOutOfBounds<T>(int index, string message, T[]? array, int elementIndex) where T : class
    {
        // A null array throws, and so does an index at or past the end. For example, a length of 3
        // with elementIndex 3 throws.
        if (array is null || array.Length <= elementIndex)
            throw new ElementException(index, message);
        return array[elementIndex];
    }

    public static T ThrowIfNull<T>(int index, string message, T? value) where T : class
    {
        if (value is null)
            throw new ElementException(index, message);
        return value;
    }

    public static void TryCatchThrow(string message, Action? action)
    {
        try
        {
            action?.Invoke();
        }
        catch (Exception ex)
        {
            // Keeps the caught exception as the inner exception, so the original cause is
            // preserved under the new message.
            throw new FieldException(message, ex);
        }
    }
}

public class RemoveClone : MonoBehaviour
{
    public void Awake()
    {
        var name = base.name;
        // Assumes the name ends with the 7-character "(Clone)". For example, "Body(Clone)" has
        // length 11, giving index 4 and the name "Body".
        var index = name.Length - "(Clone)".Length;
        base.name = name[..index];
    }
}

public class FieldException(string message, Exception innerException)
    : Exception(message, innerException)
{
}

public class ElementException(int index, string message)
    : Exception(message)
{
    public int Index { get; } = index;
}

/*
 * Reads the application identifier, version and product name from Unity's Application settings and
 * caches each in a static field on first access.
 */
using UnityEngine;

public static class BundleInfoBindings {

    private static string _bundleIdentifier;
    private static string _bundleVersion;
    private static string _bundleDisplayName;

    public static string bundleIdentifier {
        get {
            // A null or empty cached value triggers a fresh read, so an empty setting is queried
            // again on every access.
            if(string.IsNullOrEmpty(_bundleIdentifier)) {
                _bundleIdentifier = GetBundleIdentifier();
            }
            return _bundleIdentifier;
        }
    }

    public static string bundleVersion {
        get {
            if(string.IsNullOrEmpty(_bundleVersion)) {
                _bundleVersion = GetVersionInfo();
            }
            return _bundleVersion;
        }
    }

    public static string bundleDisplayName {
        get {
            if(string.IsNullOrEmpty(_bundleDisplayName)) {
                _bundleDisplayName = GetDisplayNameInfo();
            }
            return _bundleDisplayName;
        }
    }

    public static string bundleProductName {
        get {
            // Joins display name and version with one space, so a product name Game with version
            // 1.2 gives "Game 1.2".
            return bundleDisplayName + " " + bundleVersion;
        }
    }

    static string GetBundleIdentifier() {
        return Application.identifier;
    }

    static string GetVersionInfo() {
        return Application.version;
    }

    static string GetDisplayNameInfo() {
        return Application.productName;
    }
}

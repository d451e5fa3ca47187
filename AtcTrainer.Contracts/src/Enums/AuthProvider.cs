using System.Text.Json.Serialization;

namespace AtcTrainer.Contracts.Enums;

/// <summary>
/// Sign-in method. <see cref="Local"/> accounts are created by an administrator (no self-registration) and sign in with email and
/// password. <see cref="Google"/> accounts are created on first successful Google callback and link to the existing user with the
/// same verified email.
/// </summary>
[JsonConverter(typeof(JsonStringEnumConverter<AuthProvider>))]
public enum AuthProvider
{
    /// <summary>
    /// Serialized by name, so a rename breaks persisted accounts. Microsoft and Apple are members
    /// with no stated sign-in behaviour here.
    /// </summary>
    Local,
    Google,
    Microsoft,
    Apple
}

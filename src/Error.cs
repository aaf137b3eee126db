using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Model that describes an error.
/// </summary>
public class Error {
    public string Title;
    public string Message;

    /// <summary>
    /// Leaves Title and Message null until the caller assigns them.
    /// </summary>
    public Error() {
    }
}

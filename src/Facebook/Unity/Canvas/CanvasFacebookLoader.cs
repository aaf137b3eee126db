/*
 * Supplies the Facebook game object for canvas builds. It finds a CanvasFacebookGameObject, or
 * adds one, and attaches a CanvasFacebook the first time one is needed.
 */
namespace Facebook.Unity.Canvas
{
    using UnityEngine;

    internal class CanvasFacebookLoader : FB.CompiledFacebookLoader
    {
        /// <summary>
        /// Gets the fb game object.
        /// </summary>
        protected override FacebookGameObject FBGameObject
        {
            get
            {
                var fbGameObject = ComponentFactory.GetComponent<CanvasFacebookGameObject>(
                  ComponentFactory.IfNotExist.AddNew);

                // Assigning only when the field is empty lets repeated reads reuse the same
                // CanvasFacebook.
                if (fbGameObject.Facebook == null)
                {
                    fbGameObject.Facebook = new CanvasFacebook();
                }

                return fbGameObject;
            }
        }
    }
}

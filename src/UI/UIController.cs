using System;
using System.Collections.Generic;
using JALNERO.UI.Animation;
using UnityEngine;

namespace JALNERO.UI
{
    /// <summary>
    /// Helpers for list-style UI built from in-scene templates: a template is an inactive child of
    /// the list container, and every entry is a clone of it placed beside it under the same parent.
    /// Also holds the shared size and effect icons.
    /// </summary>
    public static class UIController
    {
        /// <summary>
        /// Seconds the pop-out of a removed or hidden element takes.
        /// </summary>
        private const float removeTime = 0.15f;

        private static Dictionary<string, Sprite> sizeIcons = new Dictionary<string, Sprite>();
        private static Dictionary<string, Sprite> _effectIcons;

        /// <summary>
        /// Icons for ship and module attributes, keyed by attribute (field) name. Filled on first
        /// use from the stat icon sprites (named after the attribute); names without a sprite have
        /// no entry.
        /// </summary>
        public static Dictionary<string, Sprite> effectIcons
        {
            get
            {
                if (_effectIcons == null)
                {
                    _effectIcons = new Dictionary<string, Sprite>();
                    Sprite[] sprites = Resources.LoadAll<Sprite>("UI/icons/statIcons");
                    if (sprites != null)
                    {
                        for (int i = 0; i < sprites.Length; i++)
                        {
                            if (sprites[i] != null && !_effectIcons.ContainsKey(sprites[i].name))
                            {
                                _effectIcons.Add(sprites[i].name, sprites[i]);
                            }
                        }
                    }
                }
                return _effectIcons;
            }
        }

        /// <summary>
        /// Clones the template under the template's own parent and activates the clone. The clone
        /// keeps the template's local layout; resetScale sets its local scale to one and
        /// resetRotation its local rotation to identity (for templates left scaled or turned by an
        /// animation).
        /// </summary>
        public static GameObject createFromTemplate(GameObject template, bool resetScale = false, bool resetRotation = false)
        {
            GameObject clone = UnityEngine.Object.Instantiate(template, template.transform.parent);
            if (resetScale)
            {
                clone.transform.localScale = Vector3.one;
            }
            if (resetRotation)
            {
                clone.transform.localRotation = Quaternion.identity;
            }
            clone.SetActive(true);
            return clone;
        }

        /// <summary>
        /// As createFromTemplate, returning the clone itself when T is GameObject, else the clone's
        /// component of type T (a component class or an interface), or null if it has none.
        /// </summary>
        public static T createFromTemplate<T>(GameObject template, bool resetScale = false, bool resetRotation = false)
        {
            GameObject clone = createFromTemplate(template, resetScale, resetRotation);
            if (typeof(T) == typeof(GameObject))
            {
                return (T)(object)clone;
            }
            return clone.GetComponent<T>();
        }

        /// <summary>
        /// Shrinks the button (or its animatedPart) to nothing and then destroys the button, and
        /// after that runs onRemoved. With no free tween slot the button is destroyed at once.
        /// </summary>
        public static void removeButton(GameObject button, Action onRemoved = null, GameObject animatedPart = null)
        {
            if (button == null)
            {
                if (onRemoved != null)
                {
                    onRemoved();
                }
                return;
            }

            GameObject target = animatedPart != null ? animatedPart : button;
            LeanTween.cancel(target);

            if (LeanTween.tweensRunning < LeanTween.maxSimulataneousTweens)
            {
                LeanTween.scale(target, Vector3.zero, removeTime).setIgnoreTimeScale(true).setOnComplete(() =>
                {
                    if (button != null)
                    {
                        UnityEngine.Object.Destroy(button);
                    }
                    if (onRemoved != null)
                    {
                        onRemoved();
                    }
                });
            }
            else
            {
                UnityEngine.Object.Destroy(button);
                if (onRemoved != null)
                {
                    onRemoved();
                }
            }
        }

        /// <summary>
        /// Plays the appear animations (IGBAnimation components) found on the element, or on its
        /// animatedPart when one is given. An element without animations is left as it is.
        /// </summary>
        public static void startAnimation(GameObject element, GameObject animatedPart = null)
        {
            GameObject target = animatedPart != null ? animatedPart : element;
            if (target == null)
            {
                return;
            }

            IGBAnimation[] animations = target.GetComponents<IGBAnimation>();
            for (int i = 0; i < animations.Length; i++)
            {
                animations[i].Play();
            }
        }

        /// <summary>
        /// Shrinks the element to nothing, deactivates it, restores its scale for the next time it
        /// is shown, then runs onHidden. With no free tween slot this happens at once.
        /// </summary>
        public static void HideElement(GameObject element, Action onHidden)
        {
            if (element == null)
            {
                if (onHidden != null)
                {
                    onHidden();
                }
                return;
            }

            Vector3 originalScale = element.transform.localScale;
            LeanTween.cancel(element);

            Action finish = () =>
            {
                if (element != null)
                {
                    element.SetActive(false);
                    element.transform.localScale = originalScale;
                }
                if (onHidden != null)
                {
                    onHidden();
                }
            };

            if (element.activeInHierarchy && LeanTween.tweensRunning < LeanTween.maxSimulataneousTweens)
            {
                LeanTween.scale(element, Vector3.zero, removeTime).setIgnoreTimeScale(true).setOnComplete(finish);
            }
            else
            {
                finish();
            }
        }

        /// <summary>
        /// The icon for a port size (PortSize name, e.g. "Small"), loaded once from
        /// UI/icons/sizeIcons/&lt;size&gt;; null when there is no such sprite.
        /// </summary>
        public static Sprite getSizeIcon(string size)
        {
            Sprite icon;
            if (!sizeIcons.TryGetValue(size, out icon))
            {
                icon = Resources.Load<Sprite>("UI/icons/sizeIcons/" + size);
                sizeIcons.Add(size, icon);
            }
            return icon;
        }
    }
}

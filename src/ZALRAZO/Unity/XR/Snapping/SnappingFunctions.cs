/*
 * Static helpers for the snapping system. They look up components on a transform or its ancestors
 * through a cached generic GetComponent call, and collect components or renderers down a hierarchy
 * while stopping at children that start their own snappable or colorable object. They also format
 * names, enable or disable colliders, strip components, and turn objects into semi-transparent
 * ghosts. The reflection cache is filled on first use by RecursiveUp, GetRecursiveUpComponent or
 * GetComponent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using ZALRAZO.Unity;
using ZALRAZO.Unity.XR;
using UnityEngine;

namespace ZALRAZO.Unity.XR.Snapping
{
	public static class SnappingFunctions
	{
		# region Recursive functions
		/// <summary>
		/// The open generic GetComponent&lt;T&gt; definition. It is closed over a Type on each
		/// call, so components can be looked up from a runtime Type.
		/// </summary>
		static MethodInfo _getComponentMethod;
		
		static void SetupReflectionMethod()
		{
			// GetMethods returns public methods, including ones inherited from Component. The
			// first generic method named GetComponent is kept.
			IEnumerable<MethodInfo> methods = typeof(Transform).GetMethods().Where(x => x.IsGenericMethod);
            _getComponentMethod = methods.Where(x => x.Name == "GetComponent").FirstOrDefault();
		}
		
		public static bool RecursiveUp (Transform transform, Type type)
		{
			bool value = true;
			if (transform == null)
				return false;

			if (_getComponentMethod == null)
				SetupReflectionMethod ();
			
			// Builds GetComponent<type>, so type must satisfy that method's generic constraints.
			MethodInfo methodInfo = _getComponentMethod.MakeGenericMethod (type);
			object o = methodInfo.Invoke (transform, null);
			// Casting to UnityEngine.Object uses Unity's overloaded equality, so a destroyed
			// component counts as missing just like a real null.
			if (o == null || (o is UnityEngine.Object && (UnityEngine.Object)o == null)) {
				// Walks up parent by parent. The result is true if the component sits on this
				// transform or on any ancestor, and false once the root is passed without a match.
				if (transform.parent == null)
					value = false;
				else
					value = RecursiveUp(transform.parent, type);
			}
			return value;
		}

        public static bool GetRecursiveUpComponent(Transform transform, Type type, out object component, Type[] exclusions = null)
        {
            bool value = true;
            if (transform == null)
            {
                component = null;
                return false;
            }

            if (_getComponentMethod == null)
                SetupReflectionMethod();

            MethodInfo methodInfo = _getComponentMethod.MakeGenericMethod(type);
            component = methodInfo.Invoke(transform, null);
            // An excluded component is compared by its exact runtime type. Because GetComponent
            // returns a single component, another matching component on the same object isn't
            // tried, and the search moves to the parent.
            if (component == null || (component is UnityEngine.Object && (UnityEngine.Object)component == null) || (exclusions != null && exclusions.Contains(component.GetType())))
            {
                // Cleared so that the out value is null when the search ends at the root without a
                // match.
                component = null;
                if (transform.parent == null)
                    value = false;
                else
                    value = GetRecursiveUpComponent(transform.parent, type, out component, exclusions);
            }
            return value;
        }
		#endregion
		
		/// <summary>
		/// Collects T from the base object and its descendants. It doesn't descend into any child
		/// that has its own SnappingSettings, since that subtree is a separate snappable. For
		/// example, if base A has children B (without settings) and C (with settings), the result
		/// covers A, B and B's subtree, but not C.
		/// </summary>
		public static void GetSafeChilds<T>(SnappingSettings baseSnappingSettings, Transform currentTransform, List<T> list)
		{
			if(baseSnappingSettings.transform == currentTransform)
				list.Add(currentTransform.transform.GetComponent<T>());
					
			for(int i = 0; i < currentTransform.transform.childCount; i++)
			{
				SnappingSettings settings = currentTransform.transform.GetChild(i).GetComponent<SnappingSettings>();
				if(settings == null)
				{
					T value = currentTransform.transform.GetChild(i).GetComponent<T>();
					if(value != null)
					list.Add(value);
					
					GetSafeChilds<T>(baseSnappingSettings, currentTransform.GetChild(i), list);
				}	
			}
		}
		
		public static object GetComponent(Type type, Transform transform)
		{
			if (_getComponentMethod == null)
				SetupReflectionMethod ();
			MethodInfo methodInfo = _getComponentMethod.MakeGenericMethod (type);
			return methodInfo.Invoke (transform, null);
		}
		
		/// <summary>
		/// Applies the same rules as FormatName, but renames the transform in place.
		/// </summary>
		public static void FormatTransformName(Transform transform)
		{
			// Replace underscores with white spaces.
			string subject = transform.name.Replace('_', ' ');
			subject = subject.Replace("(Clone)", string.Empty);

			StringBuilder stringBuilder = new StringBuilder();
			// Now add a space before each uppercase character remove other.
			for (int i = 0; i < subject.Length; i++)
			{
				if(char.IsUpper(subject[i]))
				{
					if(i == 0)
					{
						stringBuilder.Append(subject[i]);
					} else
					{
						stringBuilder.Append(string.Format(" {0}", char.ToLower(subject[i])));
					}
				}
				else
				{
					if(i == 0)
						stringBuilder.Append(char.ToUpper(subject[i]));
					else
						stringBuilder.Append(subject[i]);
				}
			}
			transform.name = stringBuilder.ToString();
        }

        /// <summary>
        /// Replaces underscores with spaces, drops "(Clone)", capitalizes the first character and
        /// puts a space before each later capital, which is lowered. For example,
        /// "my_objectName(Clone)" becomes "My object name". An empty name gives an empty string.
        /// </summary>
        public static string FormatName(string name)
        {
            string subject = name.Replace('_', ' ');
            subject = subject.Replace("(Clone)", string.Empty);

            StringBuilder stringBuilder = new StringBuilder();
            for (int i = 0; i < subject.Length; i++)
            {
                if (char.IsUpper(subject[i]))
                {
                    if (i == 0)
                    {
                        stringBuilder.Append(subject[i]);
                    }
                    else
                    {
                        stringBuilder.Append(string.Format(" {0}", char.ToLower(subject[i])));
                    }
                }
                else
                {
                    if (i == 0)
                        stringBuilder.Append(char.ToUpper(subject[i]));
                    else
                        stringBuilder.Append(subject[i]);
                }
            }
            return stringBuilder.ToString();
        }

        /// <summary>
        /// Removes every character the platform forbids in file names or paths. For example, "a/b"
        /// becomes "ab".
        /// </summary>
        public static string RemoveSpecialCharacters(string input)
        {
            string filteredText = input;
            string invalids = new string(System.IO.Path.GetInvalidFileNameChars()) + new string(System.IO.Path.GetInvalidPathChars());
            foreach (char c in invalids)
                filteredText = filteredText.Replace(c.ToString(), string.Empty);
            return filteredText;
        }
		
        /// <summary>
        /// Sets the enabled state of every collider on this transform, and on all its descendants
        /// when includeChids is true.
        /// </summary>
        public static void SetCollidersActive(bool value, Transform transform, bool includeChids = true)
        {
            Collider[] collider = transform.GetComponents<Collider>();
            if (collider != null)
            {
                foreach (var item in collider)
                {
                    item.enabled = value;
                }
            }

            if (transform.childCount > 0)
            {
                if (includeChids)
                {
                    int count = transform.childCount;
                    for (int i = 0; i < count; i++)
                    {
                        SetCollidersActive(value, transform.GetChild(i), includeChids);
                    }
                }
            }
        }

        public static void SetColliderActive(bool value, Transform transform)
        {
            Collider[] collider = transform.GetComponents<Collider>();
            if (collider != null)
            {
                foreach (var item in collider)
                {
                    item.enabled = value;
                }
            }
        }
		
		/// <summary>
		/// Strips behaviour from a hierarchy and keeps only transforms, mesh filters, renderers, UI
		/// behaviours and canvas renderers. A SnappingSettings is held back and destroyed only when
		/// a MovingObject comes after it in the component list. A MovingObject is destroyed in
		/// either case.
		/// </summary>
		public static void RemoveComponents(Transform tr)
		{
			Component toRemoveExcludeMove = null;
			Component[] components = tr.GetComponents<Component>();
			foreach (var component in components)
			{
				Type type = component.GetType();
				if (typeof(MovingObject).IsAssignableFrom(type) && toRemoveExcludeMove != null)
				{
					// Object.Destroy takes effect at the end of the frame, so the components array
					// and the loop stay valid.
					Component.Destroy(component);
					Component.Destroy(toRemoveExcludeMove);
				}
				else if (typeof(SnappingSettings).IsAssignableFrom(type))
				{
					toRemoveExcludeMove = component;
				}
				else if (!typeof(Transform).IsAssignableFrom(type) && 
					!typeof(MeshFilter).IsAssignableFrom(type) && 
					!typeof(Renderer).IsAssignableFrom(type) && 
                    !typeof(UnityEngine.EventSystems.UIBehaviour).IsAssignableFrom(type) &&
                    !typeof(CanvasRenderer).IsAssignableFrom(type))
				{
					Component.Destroy(component);
				}
			}
			for (int i = 0; i < tr.childCount; i++)
			{
				RemoveComponents(tr.GetChild(i));
			}
		}

		/// <summary>
		/// Ghosting lowers alpha by 0.25 and switches to transparent blending, and un-ghosting
		/// reverses both. For example, alpha 1 becomes 0.75 and then returns to 1. Calls must come
		/// in matching pairs, because two true calls lower alpha twice.
		/// </summary>
		public static void SetGhostState(bool state, Transform tr)
		{
			MeshRenderer mr = tr.GetComponent<MeshRenderer>();
			if(mr != null)
			{
				if(state)
				{
					// Renderer.material gives this renderer its own material instance, so other
					// objects sharing the material aren't changed.
					Material mat = mr.material;
					SetupMaterial.SetBlendMode(mat, SetupMaterial.BlendMode.Transparent);
					Color color = mat.GetColor(SnappingOptions.colorCacheID);
					mat.SetColor(SnappingOptions.colorCacheID, new Color(color.r, color.g, color.b, color.a - 0.25f));
				}
				else
				{
					Material mat = mr.material;
					Color color = mat.GetColor(SnappingOptions.colorCacheID);
					mat.SetColor(SnappingOptions.colorCacheID, new Color(color.r, color.g, color.b, color.a + 0.25f));
					SetupMaterial.SetBlendMode(mat, SetupMaterial.BlendMode.Opaque);
				}
			} 
			
			if(tr.childCount>0)
			{
				for (int i = 0; i < tr.childCount; i++)
				{
					SetGhostState(state, tr.GetChild(i));
				}
			}
		}
		
		/// <summary>
		/// If the target has no SnappingSettings but is a proxy, the lookup moves to the proxy's
		/// interactive target and can repeat through further proxies. A non-proxy without settings
		/// gives null.
		/// </summary>
		public static SnappingSettings GetSnappingSettingsFromChild(ITargetMoveObject targetMoveObject)
		{
			SnappingSettings settings = targetMoveObject.transform.GetComponent<SnappingSettings>();
			if(settings == null)
			{
				if (targetMoveObject.isProxy) {
					BaseProxy proxy = targetMoveObject as BaseProxy;
					return GetSnappingSettingsFromChild (proxy.interactiveTarget.transform.GetComponent<ITargetMoveObject> ());
				}
			}
			return settings;
		}
		
		public static void DestroyCurrentObject(ITargetMoveObject target, DeviceSnapping device = null)
		{
			// With no device given, the right device is used unless it holds another target, in
			// which case the left device is used, whether or not it holds this one.
			if (device == null) {
				device = NotifyManager.instance.activeUser.rightDevice as DeviceSnapping;
				if (device != null && device.selectedTarget != target)
					device = NotifyManager.instance.activeUser.leftDevice as DeviceSnapping;
			}
			if(device != null)
			{
				NotifyManager.instance.activeUser.Release(device.gameObject, true);
                ReplayManager.instance.Unregister(device);
                UnityEngine.Object.Destroy(device.gameObject);
				// When a device is found, the object two levels above the target is destroyed, so
				// the target must have a parent and a grandparent in this case.
				UnityEngine.Object.Destroy(target.transform.parent.parent.gameObject);
            }
			else
			{
				UnityEngine.Object.Destroy(target.gameObject);
			}
		}
		
		/// <summary>
		/// Keeps a renderer's transform, the material it had when captured and that material's
		/// color, so a ghosted object can be restored. currentAlpha is filled in by
		/// CreateGhostMaterial.
		/// </summary>
		public class MaterialData{
            public Material material;
			public Transform transform;
			public Color originalColor;
			public float currentAlpha;
			public MaterialData(Transform transform)
			{
				this.transform = transform;
				// This constructor needs a Renderer on the transform.
				material = transform.GetComponent<Renderer>().material;
				originalColor = material.GetColor(SnappingOptions.colorCacheID);
            }
            public MaterialData(Transform transform, Material material)
            {
                this.transform = transform;
                this.material = material;
                originalColor = material.GetColor(SnappingOptions.colorCacheID);
            }
        }

        /// <summary>
        /// Captures every renderer under the selected target, then gives each one a copy of its
        /// material. The copy is set to premultiplied transparent blending with depth writes off,
        /// render queue 3000 and half the alpha; for example, 0.8 becomes 0.4. The list isn't
        /// cleared, so entries already in it are processed too.
        /// </summary>
        public static void CreateGhostMaterial(DeviceSnapping device, ref List<MaterialData> childs)
        {
            GetMaterials(childs, device.selectedTarget.transform);
			int count = childs.Count;
            for (int i = 0; i < count; i++)
            {
                MeshRenderer meshRenderer = childs[i].transform.GetComponent<MeshRenderer>();
                if (!meshRenderer.material.HasProperty("_Color"))
                    continue;
                // The copy replaces the renderer's material, while MaterialData still references
                // the material used before ghosting.
                Material material = new Material(meshRenderer.material);
                material.SetOverrideTag("RenderType", "Transparent");
                material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.One);
                material.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                material.SetInt("_ZWrite", 0);
                material.DisableKeyword("_ALPHATEST_ON");
                material.DisableKeyword("_ALPHABLEND_ON");
                material.EnableKeyword("_ALPHAPREMULTIPLY_ON");
                material.renderQueue = 3000;
                meshRenderer.material = material;
                Color col = material.GetColor(SnappingOptions.colorCacheID);
                col.a = col.a / 2.0f;
                childs[i].currentAlpha = col.a;
                material.SetColor(SnappingOptions.colorCacheID, col);
            }
        }
		
		/// <summary>
		/// Depth-first, adding a parent's entry before its children's. Renderers whose material has
		/// no _Color property are skipped.
		/// </summary>
		public static void GetMaterials(List<MaterialData> childs, Transform transform)
		{
			MeshRenderer meshRenderer = transform.GetComponent<MeshRenderer>();
			if(meshRenderer != null && meshRenderer.material.HasProperty("_Color"))
			{
				childs.Add (new MaterialData(transform, meshRenderer.material));
			}
			if(transform.childCount == 0)
				return;
			
			for (int i = 0; i < transform.childCount; i++)
			{
				GetMaterials(childs, transform.GetChild(i));
			}
		}
		
		public static bool CheckAllowPlacement(Transform transform)
		{
			return true;
		}
		
		#region Colorable
		/// <summary>
		/// Collects MeshRenderers from this transform and its descendants, stopping at any child
		/// with its own IColorable. The exception is a child that is a proxy whose interactive
		/// target is source, whose subtree is still included. The transform passed in has its
		/// renderer added without this check.
		/// </summary>
		public static void GetColorableRenderersRec(IColorable source, Transform transform, ref List<MeshRenderer> renderers)
        {
			MeshRenderer meshRenderer = transform.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                renderers.Add(meshRenderer);
            }
            for (int i = 0; i < transform.childCount; i++)
            {
                IColorable colorable = transform.GetChild(i).GetComponent<IColorable>();
				if(colorable == null)
				{
					GetColorableRenderersRec(source, transform.GetChild(i), ref renderers);
				}
				else
				{
					if(colorable.isProxy && colorable.transform.GetComponent<BaseProxy>().interactiveTarget == source)
						GetColorableRenderersRec(source, transform.GetChild(i), ref renderers);
				}
            }
        }
        #endregion
    }
}

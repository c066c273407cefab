/*
 * Publishes scroll, slider and interactability features to Lua through LuaRgsHelper. Each Register
 * opens a module or class scope and attaches C# handlers under Lua names. Every handler takes its
 * receiver from Lua argument 1, reads method arguments from index 2 and assigned property values
 * from index 3, and returns the number of values it pushed. The ScrollView module functions never
 * act on their argument directly: they read its M3SVSettings and go through settings.tabGo to
 * reach the scroll components. InteractableComponent is attached on demand by Enable and Disable,
 * and switches the object's collider on or off.
 */
namespace NGUI.ToLua {
    public class LuaToScrollView {
        /// <summary>
        /// The Lua module name that Register passes to RgsM.
        /// </summary>
        private const string TypeOfScrollView = "ScrollView";

        /// <summary>
        /// Registers the functions inside the using block opened by RgsM. RgsM takes no component
        /// type, unlike the RgsClass calls below, so these are plain functions that take a
        /// GameObject as argument 1.
        /// </summary>
        public static void Register(System.IntPtr L) {
            using (LuaRgsHelper.RgsModule lua = LuaRgsHelper.RgsM (TypeOfScrollView)) {
                LuaRgsHelper.FunctionX("SetCardSpacing", GO_SetCardSpacing);
				LuaRgsHelper.FunctionX("SetScrollWheelFactor", GO_SetScrollWheelFactor);
				LuaRgsHelper.FunctionX("GetScrollEndless", GO_GetScrollEndless);
				LuaRgsHelper.FunctionX("GetScrollObjects", GO_GetScrollObjects);
            }
        }

		/// <summary>
		/// SetScrollWheelFactor(factor). The scroll view is found with GetComponentInParent
		/// starting from tabGo, so it may sit on tabGo or on any ancestor. A missing settings
		/// component, tabGo or view makes the call do nothing.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		static int GO_SetScrollWheelFactor(System.IntPtr L) {
			UnityEngine.GameObject go_g = LuaRgsHelper.GetGameObject(1);
			M3SVSettings svs = GCOptimize.X_GetComponent<M3SVSettings>(go_g);
			if (svs != null && svs.tabGo != null) {
				M3UIScrollView sv = svs.tabGo.GetComponentInParent<M3UIScrollView>();
				if (sv !=null) {
					sv.scrollWheelFactor = LuaRgsHelper.Get<float>(2);
				}
            }
			return 0;
        }

		/// <summary>
		/// SetCardSpacing(spacing). Unlike the wheel factor, the M3UIScrollEndless must be on tabGo
		/// itself, because X_GetComponent does not search parents. If any link in the chain is
		/// missing, nothing is changed.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		static int GO_SetCardSpacing(System.IntPtr L) {
			UnityEngine.GameObject go_g = LuaRgsHelper.GetGameObject(1);
			M3SVSettings svs = GCOptimize.X_GetComponent<M3SVSettings>(go_g);
			if (svs != null && svs.tabGo != null) {
				M3UIScrollEndless se = GCOptimize.X_GetComponent <M3UIScrollEndless>( svs.tabGo);
				if (se != null) {
					se.spacing = LuaRgsHelper.Get<int>(2);
				}
            }
			return 0;
        }

        /// <summary>
        /// GetScrollObjects() pushes exactly one value in every branch. It is nil when the settings
        /// component or tabGo is missing; otherwise it is whatever X_GetComponent finds on tabGo.
        /// </summary>
        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int GO_GetScrollObjects(System.IntPtr L) {
            UnityEngine.GameObject go_g = LuaRgsHelper.GetGameObject(1);
			M3SVSettings svs = GCOptimize.X_GetComponent<M3SVSettings>(go_g);
			if (svs != null) {
				if (svs.tabGo != null) {
					M3UIScrollObjects so = GCOptimize.X_GetComponent <M3UIScrollObjects> (svs.tabGo);
					LuaRgsHelper.Put<M3UIScrollObjects>(so);
				} else {
                    LuaRgsHelper.PutNil();
                }
            } else {
                LuaRgsHelper.PutNil();
            }

			return 1;
        }

        /// <summary>
        /// GetScrollEndless() is the same lookup as GetScrollObjects, returning the
        /// M3UIScrollEndless on tabGo instead.
        /// </summary>
        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int GO_GetScrollEndless(System.IntPtr L) {
            UnityEngine.GameObject go_g = LuaRgsHelper.GetGameObject(1);
            M3SVSettings svs = GCOptimize.X_GetComponent<M3SVSettings>(go_g);
            if (svs != null) {
                if (svs.tabGo != null) {
                    M3UIScrollEndless se = GCOptimize.X_GetComponent<M3UIScrollEndless>(svs.tabGo);
                    LuaRgsHelper.Put<M3UIScrollEndless>(se);
                } else {
                    LuaRgsHelper.PutNil();
                }
            } else {
                LuaRgsHelper.PutNil();
            }

            return 1;
        }
    }

    /// <summary>
    /// Binds M3UIScrollEndless as the Lua class "ScrollEndless", registered with Component as the
    /// second type argument of RgsClass. None of its handlers checks the type of argument 1 except
    /// the OnDragingPage setter.
    /// </summary>
    public class LuaToScrollEndless {
        private const string TypeOfScrollEndless = "ScrollEndless";
		public static void Register(System.IntPtr L) {
			using (LuaRgsHelper.RgsObject lua = LuaRgsHelper.RgsClass<M3UIScrollEndless, UnityEngine.Component>(TypeOfScrollEndless)) {
				LuaRgsHelper.ClassType<M3UIScrollEndless>();
				LuaRgsHelper.FunctionX("Init", Init);
				LuaRgsHelper.FunctionX("ResetPosition", ResetPosition);
				LuaRgsHelper.FunctionX("GetTab", GetTab);
				LuaRgsHelper.FunctionX("SetCapacity", SetCapacity);
				LuaRgsHelper.FunctionX("SetDragScroll", SetDragScroll);
				LuaRgsHelper.FunctionX("SetDragMomentum", SetDragMomentum);
                LuaRgsHelper.FunctionX("SetCenterOnIndex", SetCenterOnIndex);
				LuaRgsHelper.FunctionX("SetCenterOnChild", SetCenterOnChild);
				LuaRgsHelper.FunctionX("SetGapOnSurface", SetGapOnSurface);
				LuaRgsHelper.FunctionX("RestrainScroll", RestrainScroll);
				// GO_capa is read-only because its setter is null. OnDragingPage is write-only
				// because its getter is null, so Lua can assign a callback but cannot read one
				// back.
				LuaRgsHelper.PropertyX("GO_capa", get_Item_capa, null);
				LuaRgsHelper.PropertyX("OnDragingPage", null, set_OnDragingPage);
			}
		}

		/// <summary>
		/// The setter for OnDragingPage takes the assigned Lua function from index 3.
		/// MakeDelegateV&lt;int&gt; wraps it as a callback taking one int. Assigning nil clears the
		/// delegate. Unlike the ScrollObjects callbacks, nothing is stored through SetScriptFunc.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
		static int set_OnDragingPage(System.IntPtr L) {
			if (LuaRgsHelper.IsType(1, typeof(M3UIScrollEndless))) {
				M3UIScrollEndless inst = LuaRgsHelper.Get<M3UIScrollEndless>(1);
				LuaInterface.LuaFunction func = LuaRgsHelper.Get<LuaInterface.LuaFunction>(3);
				if (func != null) {
					// Invoke of the wrapper is bound as the OnDragPageID delegate, so each page
					// event calls into Lua with the page id.
					inst.onDragingPage = new M3UIScrollEndless.OnDragPageID(LuaRgsHelper.MakeDelegateV<int>(func).Invoke);
				} else {
					inst.onDragingPage = null;
				}
			} else {
				LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: M3UIScrollEndless.OnDragingPage");
			}
			return 0;
		}

		/// <summary>
		/// SetCenterOnChild(flag) writes the bool field directly. No method on the component is
		/// called here.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		static int SetCenterOnChild (System.IntPtr L) {
			M3UIScrollEndless inst = LuaRgsHelper.Get<M3UIScrollEndless> (1);
			inst.centerOnChild = LuaRgsHelper.Get<bool> (2);
			return 0;
		}
        
        /// <summary>
        /// Init calls ForceAwake on the component before Init. The ScrollObjects Init below has no
        /// such first step, so keep this order when changing either binding.
        /// </summary>
        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int Init(System.IntPtr L) {
            M3UIScrollEndless inst = LuaRgsHelper.Get<M3UIScrollEndless>(1);
			inst.ForceAwake ();
            inst.Init ();
            return 0;
        }

        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
		static int ResetPosition(System.IntPtr L) {
            M3UIScrollEndless inst = LuaRgsHelper.Get<M3UIScrollEndless>(1);
            inst.ResetPosition();

            return 0;
        }
		
		/// <summary>
		/// RestrainScroll(page) passes the page straight to the component. Unlike the ScrollObjects
		/// version, it does not reset any bounds flag first.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		static int RestrainScroll(System.IntPtr L) {
			M3UIScrollEndless inst = LuaRgsHelper.Get<M3UIScrollEndless>(1);
			int page = LuaRgsHelper.Get<int> (2);
            inst.RestrainScroll(page);
			return 0;
        }

		/// <summary>
		/// SetCenterOnIndex(index) forwards the int to the component without any range check here.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		static int SetCenterOnIndex (System.IntPtr L) {
			M3UIScrollEndless inst = LuaRgsHelper.Get<M3UIScrollEndless> (1);
			int index = LuaRgsHelper.Get<int> (2);
            inst.SetCenterOnIndex(index);
            return 0;
        }

		/// <summary>
		/// SetDragScroll(strength) forwards a float. SetDragMomentum below does the same.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		static int SetDragScroll (System.IntPtr L) {
			M3UIScrollEndless inst = LuaRgsHelper.Get<M3UIScrollEndless> (1);
			float strength = LuaRgsHelper.Get<float> (2);
            inst.SetDragScroll(strength);
            return 0;
        }

		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		static int SetDragMomentum (System.IntPtr L) {
			M3UIScrollEndless inst = LuaRgsHelper.Get<M3UIScrollEndless> (1);
			float strength = LuaRgsHelper.Get<float> (2);
            inst.SetDragMomentum(strength);
            return 0;
        }

		/// <summary>
		/// SetGapOnSurface(gap) assigns the GapOnSurf member directly instead of calling a setter
		/// method.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		static int SetGapOnSurface (System.IntPtr L) {
			M3UIScrollEndless inst = LuaRgsHelper.Get<M3UIScrollEndless> (1);
			int gap = LuaRgsHelper.Get<int> (2);
			inst.GapOnSurf = gap;
            return 0;
        }

		/// <summary>
		/// GetTab() pushes the ScrollSurface array with LuaScriptMgr.PushArray, which takes L
		/// explicitly, unlike the LuaRgsHelper.Put calls used elsewhere.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		static int GetTab (System.IntPtr L) {
			M3UIScrollEndless se = LuaRgsHelper.Get<M3UIScrollEndless> (1);

			ScrollSurface[] s = se.GetTab ();
			LuaScriptMgr.PushArray (L, s);
            return 1;
        }

		/// <summary>
		/// SetCapacity(cap) forwards the int. The GO_capa property reads the component's Capa back.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		static int SetCapacity (System.IntPtr L) {
			M3UIScrollEndless inst = LuaRgsHelper.Get<M3UIScrollEndless> (1);
			int cap = LuaRgsHelper.Get<int> (2);
            inst.SetCapacity(cap);
            return 0;
        }

		/// <summary>
		/// Getter for GO_capa. It pushes one value: the component's Capa.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		static int get_Item_capa(System.IntPtr L) {
			M3UIScrollEndless se = LuaRgsHelper.Get<M3UIScrollEndless> (1);
			LuaRgsHelper.Put(se.Capa);
			return 1;
        }
    }

    /// <summary>
    /// Binds M3UIScrollObjects as "ScrollObjects". Its four drag callbacks are write-only
    /// properties that share one pattern.
    /// </summary>
    public class LuaToScrollObjects {
        private const string TypeOfScrollObjects = "ScrollObjects";
        public static void Register(System.IntPtr L) {
			using( LuaRgsHelper.RgsObject lua = LuaRgsHelper.RgsClass<M3UIScrollObjects, UnityEngine.Component>(TypeOfScrollObjects)) {
				LuaRgsHelper.ClassType<M3UIScrollObjects>();
				LuaRgsHelper.FunctionX("Init", Init);
				LuaRgsHelper.FunctionX("ResetPosition", ResetPosition);
				LuaRgsHelper.FunctionX("RepositionNow", RepositionNow);
				LuaRgsHelper.FunctionX("ConstrainOffset", ConstrainOffset);
				LuaRgsHelper.FunctionX("SetRestrictBounds", SetRestrictBounds);
				LuaRgsHelper.FunctionX("RestrainScroll", RestrainScroll);
				LuaRgsHelper.FunctionX("GetCellCount", GetCellCount);
				LuaRgsHelper.FunctionX("GetCell", GetCell);
				LuaRgsHelper.PropertyX("OnDragWithinBounds", null, set_OnDragWithinBounds);
				LuaRgsHelper.PropertyX("OnDragWhenFinished", null, set_OnDragWhenFinished);
				LuaRgsHelper.PropertyX("OnDragWhenStarted", null, set_OnDragWhenStarted);
				LuaRgsHelper.PropertyX("OnDragAfterRecycle", null, set_OnDragAfterRecycle);
            }
        }

		/// <summary>
		/// Each drag-callback setter keeps two stores in step. The function is saved by name
		/// through SetScriptFunc and also wrapped as a delegate with MakeDelegateV. Assigning nil
		/// clears both. If argument 1 is not an M3UIScrollObjects, a Lua error is raised.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		static int set_OnDragAfterRecycle(System.IntPtr L) {
			if (LuaRgsHelper.IsType(1, typeof(M3UIScrollObjects))) {
				M3UIScrollObjects inst = LuaRgsHelper.Get<M3UIScrollObjects>(1);
				LuaInterface.LuaFunction func = LuaRgsHelper.Get<LuaInterface.LuaFunction>(3);
				if (func != null) {
					inst.SetScriptFunc("OnDragAfterRecycle", func);
					inst.onDragAfterRecycle = new M3UIScrollObjects.OnDragAfterRecycle(LuaRgsHelper.MakeDelegateV(func).Invoke);
				}  else {
					inst.SetScriptFunc("OnDragAfterRecycle", null);
					inst.onDragAfterRecycle = null;
				}
			} else {
				LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: ScrollObjects.OnDragAfterRecycle");
			}
			return 0;
		}

        /// <summary>
        /// Same two-store pattern as OnDragAfterRecycle, for the drag-start callback.
        /// </summary>
        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int set_OnDragWhenStarted(System.IntPtr L) {
            if (LuaRgsHelper.IsType(1, typeof(M3UIScrollObjects))) {
                M3UIScrollObjects inst = LuaRgsHelper.Get<M3UIScrollObjects>(1);
                LuaInterface.LuaFunction func = LuaRgsHelper.Get<LuaInterface.LuaFunction>(3);
                if (func != null) {
                    inst.SetScriptFunc("OnDragWhenStarted", func);
                    inst.onDragWhenStarted = new M3UIScrollObjects.OnDragWhenStarted(LuaRgsHelper.MakeDelegateV(func).Invoke);
                } else {
                    inst.SetScriptFunc("OnDragWhenStarted", null);
                    inst.onDragWhenStarted = null;
                }
            } else {
                LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: ScrollObjects.OnDragWhenStarted");
            }
            return 0;
        }

        /// <summary>
        /// GetCellCount() pushes the number of entries in the component's children list.
        /// </summary>
        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int GetCellCount(System.IntPtr L) {
            M3UIScrollObjects so = LuaRgsHelper.Get<M3UIScrollObjects>(1);

			SharedList<UnityEngine.Transform> children = so.children;
			LuaRgsHelper.Put(children.Count);
            return 1;
        }

        /// <summary>
        /// GetCell(index) uses a zero-based index into children. With 3 children, index 0 to 2
        /// returns that child's GameObject, while 3 or -1 returns nil.
        /// </summary>
        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int GetCell(System.IntPtr L) {
            M3UIScrollObjects so = LuaRgsHelper.Get<M3UIScrollObjects>(1);
            int index = LuaRgsHelper.Get<int>(2);

			SharedList<UnityEngine.Transform> children = so.children;
			if (children.Count > 0) {
                if(index > children.Count - 1 || index < 0) {
                    LuaRgsHelper.PutNil();
                } else {
					UnityEngine.GameObject child = children [index].gameObject;
                    LuaRgsHelper.Put<UnityEngine.GameObject>(child);
                }
            }

			return 1;
        }

        /// <summary>
        /// SetRestrictBounds([flag]). Argument 2 is optional, and anything that is not a Lua bool
        /// counts as false. mCalculatedBounds is set false before RestrictWithinBounds runs, as
        /// RestrainScroll does below.
        /// </summary>
        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int SetRestrictBounds(System.IntPtr L) {
			M3UIScrollObjects so = LuaRgsHelper.Get<M3UIScrollObjects>(1);
            bool b = false;
            if (LuaRgsHelper.IsType(2, typeof(bool))) {
                b = LuaRgsHelper.Get<bool>(2);
            }
            so.mScroll.mCalculatedBounds = false;
            so.mScroll.RestrictWithinBounds(b);
            return 0;
        }

        /// <summary>
        /// RestrainScroll(page) also clears mCalculatedBounds on the inner scroll before delegating
        /// to the component.
        /// </summary>
        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int RestrainScroll(System.IntPtr L) {
            M3UIScrollObjects so = LuaRgsHelper.Get<M3UIScrollObjects>(1);
            int page = LuaRgsHelper.Get<int>(2);
            so.mScroll.mCalculatedBounds = false;
            so.RestrainScroll(page);
            return 0;
        }

        /// <summary>
        /// Same two-store pattern, for the drag-finished callback.
        /// </summary>
        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int set_OnDragWhenFinished(System.IntPtr L) {
            if (LuaRgsHelper.IsType(1, typeof(M3UIScrollObjects))) {
                M3UIScrollObjects inst = LuaRgsHelper.Get<M3UIScrollObjects>(1);
				LuaInterface.LuaFunction func = LuaRgsHelper.Get<LuaInterface.LuaFunction>(3);
                if (func != null) {
                    inst.SetScriptFunc("OnDragWhenFinished", func);
                    inst.onDragWhenFinished = new M3UIScrollObjects.OnDragWhenFinished(LuaRgsHelper.MakeDelegateV(func).Invoke);
                } else {
                    inst.SetScriptFunc("OnDragWhenFinished", null);
                    inst.onDragWhenFinished = null;
                }
            } else {
                LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: ScrollObjects.OnDragWhenFinished");
            }
            return 0;
        }

        /// <summary>
        /// ConstrainOffset() returns the Vector3 computed by the inner scroll, pushed with
        /// LuaScriptMgr.Push. A wrong type for argument 1 raises a Lua error instead.
        /// </summary>
        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int ConstrainOffset(System.IntPtr L) {
            if (LuaRgsHelper.IsType(1, typeof(M3UIScrollObjects))) {
                M3UIScrollObjects inst = LuaRgsHelper.Get<M3UIScrollObjects>(1);
                UnityEngine.Vector3 v = inst.mScroll.ConstrainOffset();
                LuaScriptMgr.Push(L, v);
                return 1;
            }
            LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: ScrollObjects.ConstraitOffset");
            return 0;
        }

        /// <summary>
        /// Same two-store pattern, for the within-bounds drag callback.
        /// </summary>
        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int set_OnDragWithinBounds(System.IntPtr L) {
            if (LuaRgsHelper.IsType(1, typeof(M3UIScrollObjects))) {
                M3UIScrollObjects inst = LuaRgsHelper.Get<M3UIScrollObjects>(1);
                LuaInterface.LuaFunction func = LuaRgsHelper.Get<LuaInterface.LuaFunction>(3);
                if (func != null) {
                    inst.SetScriptFunc("OnDragWithinBounds", func);
                    inst.onDragWithinBounds = new M3UIScrollObjects.OnDragWithinBounds(LuaRgsHelper.MakeDelegateV(func).Invoke);
                } else {
                    inst.SetScriptFunc("OnDragWithinBounds", null);
                    inst.onDragWithinBounds = null;
                }
            } else {
                LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: ScrollObjects.OnDragWithinBounds");
            }
            return 0;
        }

        /// <summary>
        /// Init() calls the component's Init alone, with no ForceAwake step, unlike ScrollEndless.
        /// </summary>
        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int Init(System.IntPtr L) {
            M3UIScrollObjects inst = LuaRgsHelper.Get<M3UIScrollObjects>(1);
            inst.Init();
            return 0;
        }

        /// <summary>
        /// ResetPosition() always passes false to the component's ResetPosition; Lua cannot choose
        /// that flag.
        /// </summary>
        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int ResetPosition(System.IntPtr L) {
            M3UIScrollObjects inst = LuaRgsHelper.Get<M3UIScrollObjects>(1);
            inst.ResetPosition(false);
            return 0;
        }

        /// <summary>
        /// RepositionNow() forwards to the component and returns nothing to Lua.
        /// </summary>
        [LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        static int RepositionNow(System.IntPtr L) {
            M3UIScrollObjects inst = LuaRgsHelper.Get<M3UIScrollObjects>(1);
            inst.RepositionNow();
            return 0;
        }
    }

	/// <summary>
	/// Binds UISlider as "Slider". Several entries reuse handlers from other binding classes:
	/// SetVisible, GetFontString, GetTexture, Enable and Disable. The value property is readable
	/// and writable, while OnValueChanged is write-only.
	/// </summary>
	public class LuaToSlider {
		private const string TypeOfSlider = "Slider";
		public static void Register( System.IntPtr L) {
			using (LuaRgsHelper.RgsObject lua = LuaRgsHelper.RgsClass<UISlider, UnityEngine.Component>(TypeOfSlider)) {
				LuaRgsHelper.FunctionX ("SetVisible", NGUI.ToLua.LuaToScriptObject.SetVisible);
				LuaRgsHelper.FunctionX ("GetFontString", NGUI.ToLua.LuaToFontString.GetFontString);
				LuaRgsHelper.FunctionX ("GetTexture", NGUI.ToLua.LuaToTexture.GetTexture);
				LuaRgsHelper.FunctionX ("GetSlider", GetSlider);
				LuaRgsHelper.FunctionX ("Enable", NGUI.ToLua.LuaToInteractable.Enable);
				LuaRgsHelper.FunctionX ("Disable", NGUI.ToLua.LuaToInteractable.Disable);

				LuaRgsHelper.PropertyX ("value", get_value, set_value);
				LuaRgsHelper.PropertyX ("OnValueChanged", null, set_OnValueChanged);
			}
		}

		/// <summary>
		/// Hands the slider's onChange list to EventDelegate_Set, which does the work of installing
		/// the handler. This setter only checks that argument 1 is a UISlider.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
		static int set_OnValueChanged(System.IntPtr L) {
			if (LuaRgsHelper.IsType (1, typeof(UISlider))) {
				UISlider uiSlider = LuaRgsHelper.Get<UISlider> (1);
				LuaRgsHelper.EventDelegate_Set(uiSlider.onChange);
			} else {
				LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: Slider.OnValueChanged");
			}
			return 0;
		}

		/// <summary>
		/// Getter for value. It pushes the slider's float and returns 1, or raises a Lua error if
		/// argument 1 is not a UISlider.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		static int get_value(System.IntPtr L) {
			if (LuaRgsHelper.IsType (1, typeof(UISlider))) {
				UISlider uiSlider = LuaRgsHelper.Get<UISlider> (1);
				LuaRgsHelper.Put (uiSlider.value);
				return 1;
			} else {
				LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: Slider.value");
			}
			return 0;
		}

		/// <summary>
		/// Setter for value. The new float is read from index 3, where property setters receive the
		/// assigned value.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		static int set_value(System.IntPtr L) {
			if (LuaRgsHelper.IsType (1, typeof(UISlider))) {
				UISlider uiSlider = LuaRgsHelper.Get<UISlider> (1);
				uiSlider.value = LuaRgsHelper.Get<float> (3);
			} else {
				LuaInterface.LuaDLL.luaL_error(L, "invalid arguments to method: Slider.value");
			}
			return 0;
		}

		/// <summary>
		/// GetSlider(go, child) mirrors GetTexture. A string child is a Transform.Find path; a
		/// number is a zero-based child index; any other type reads go itself. With two children,
		/// index 2 returns nil. The result is the UISlider found by X_GetComponent.
		/// </summary>
		[LuaInterface.MonoPInvokeCallback (typeof(LuaInterface.LuaCSFunction))]
		public static int GetSlider(System.IntPtr L) {
			UnityEngine.GameObject go_self = LuaRgsHelper.GetGameObject(1);
			// A null object selects LUA_TNIL, which matches neither case. Both lookups are
			// skipped, and control falls to the error branch below.
			switch (go_self == null ? LuaInterface.LuaTypes.LUA_TNIL : LuaInterface.LuaDLL.lua_type(L, 2)) {
			case LuaInterface.LuaTypes.LUA_TSTRING:
				string path = LuaInterface.LuaDLL.lua_tostring(L, 2);
				UnityEngine.Transform found = go_self.transform.Find(path);
				if (found == null) {
					LuaRgsHelper.PutNil();
					return 1;
				}
				go_self = found.gameObject;
				break;
			case LuaInterface.LuaTypes.LUA_TNUMBER:
				// The Lua number is truncated by the cast, so 1.9 selects child 1.
				int index = (int)LuaInterface.LuaDLL.lua_tonumber(L, 2);
				UnityEngine.Transform parent = go_self.transform;
				if (index >= parent.childCount || index < 0) {
					LuaRgsHelper.PutNil();
					return 1;
				}
				parent = parent.GetChild(index);
				go_self = parent.gameObject;
				break;
			}
			if (go_self == null) {
				LuaInterface.LuaDLL.luaL_error(L, "Cann't find texture arguments: GameObject:GetSlider");
				LuaRgsHelper.PutNil();
			} else {
				UISlider uiSlider = GCOptimize.X_GetComponent<UISlider>(go_self);
				LuaRgsHelper.Put<UISlider>(uiSlider);
			}
			return 1;
		}
	}

    /// <summary>
    /// Reports and sets whether an object can be interacted with, by enabling or disabling its 3D
    /// or 2D collider.
    /// </summary>
    class InteractableComponent : UnityEngine.MonoBehaviour {
        [System.NonSerialized]
        UnityEngine.GameObject mGo;
        [System.NonSerialized]
        UnityEngine.Collider mCollider;
        [System.NonSerialized]
        UnityEngine.Collider2D mCollider2D;

        /// <summary>
        /// The colliders are fetched only here in Awake. A collider added to the object later is
        /// not seen by interactable.
        /// </summary>
        void Awake() {
            mGo = gameObject;
            mCollider = GCOptimize.X_GetComponent<UnityEngine.Collider>(gameObject);
            mCollider2D = GCOptimize.X_GetComponent<UnityEngine.Collider2D>(gameObject);
        }

		/// <summary>
		/// The 3D collider takes priority: when both kinds exist, the getter reads the 3D one and
		/// the setter changes only that one. With no collider, the getter returns false and the
		/// setter does nothing.
		/// </summary>
		public bool interactable {
            get {
                if (mCollider != null)
                    return mCollider.enabled;
                if (mCollider2D != null) {
                    return mCollider2D.enabled;
                }
                // default.
                return false;
            }
            set {
                if (mCollider != null)
                    mCollider.enabled = value;
                else if (mCollider2D != null) {
                    mCollider2D.enabled = value;
                }
            }
        }

        /// <summary>
        /// Reuses an existing component, so repeated Enable and Disable calls do not stack copies
        /// on the object.
        /// </summary>
        internal static InteractableComponent GetOrAdd(UnityEngine.GameObject GO_self) {
            InteractableComponent ic = GCOptimize.X_GetComponent<InteractableComponent>(GO_self);
            if (ic == null) {
                ic = GO_self.AddComponent<InteractableComponent>();
            }
            return ic;
        }
    }

    /// <summary>
    /// Shared Enable and Disable handlers for bindings such as Slider. Each call attaches
    /// InteractableComponent on first use, then sets interactable to true or false.
    /// </summary>
    class LuaToInteractable {
		[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        public static int Enable(System.IntPtr L) {
            UnityEngine.GameObject go_self = LuaRgsHelper.GetGameObject(1);
            InteractableComponent ic = InteractableComponent.GetOrAdd(go_self);
            ic.interactable = true;
            return 0;
        }
		[LuaInterface.MonoPInvokeCallback(typeof(LuaInterface.LuaCSFunction))]
        public static int Disable(System.IntPtr L) {
            UnityEngine.GameObject go_self = LuaRgsHelper.GetGameObject(1);
            InteractableComponent ic = InteractableComponent.GetOrAdd(go_self);
            ic.interactable = false;
            return 0;
        }
    }
}

/*
 * Builds reusable animatable-property objects that read and write single float components of a
 * widget's render state or of a sprite's vertex color. The static constructor creates one shared
 * DelegatingPropertyType per component (location offset, scale, rotation and color scale), each
 * pairing a getter lambda with a setter lambda. DelegatingPropertyType stores those two callbacks
 * and forwards every call to them with the widget it receives. The four nested GuiSpriteVertex
 * types are each bound to one GuiSprite at construction and change one channel of its VertexColor,
 * ignoring the widget they are handed. Their equality and hashing depend on the concrete type and
 * the sprite reference together.
 */
using System;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui.Components.Animation;
using Halfling.Gui.Components.Graphics;

namespace Halfling.Gui.Animation
{
    /// <summary>
    /// Defines commonly used widget animatable properties.
    /// </summary>
    public static partial class AnimProps
    {
        /// <summary>
        /// Runs once per process before first use, so every caller shares the same property
        /// instances. Each setter reads the whole value, changes one component and assigns it back,
        /// which keeps the other components as they were.
        /// </summary>
        static AnimProps()
        {
            // Example: with an offset of (3, 4), SetValue(w, 10) stores (10, 4); the Y component
            // is read back unchanged.
            XOffset = new DelegatingPropertyType(w => w.RenderSettings.LocationOffset.X,
                (w, val) =>
                {
                    // The local copy is edited and then assigned back; if LocationOffset yields a
                    // copy, as a struct property would, editing it in place would never reach
                    // RenderSettings.
                    var offs = w.RenderSettings.LocationOffset;
                    offs.X = val;
                    w.RenderSettings.LocationOffset = offs;
                });
            YOffset = new DelegatingPropertyType(w => w.RenderSettings.LocationOffset.Y,
                (w, val) =>
                {
                    var offs = w.RenderSettings.LocationOffset;
                    offs.Y = val;
                    w.RenderSettings.LocationOffset = offs;
                });
            // Scale setters follow the same pattern as the offset ones, so animating X never
            // disturbs Y.
            XScale = new DelegatingPropertyType(w => w.RenderSettings.ScaleFactor.X,
                (w, val) =>
                {
                    var scale = w.RenderSettings.ScaleFactor;
                    scale.X = val;
                    w.RenderSettings.ScaleFactor = scale;
                });
            YScale = new DelegatingPropertyType(w => w.RenderSettings.ScaleFactor.Y,
                (w, val) =>
                {
                    var scale = w.RenderSettings.ScaleFactor;
                    scale.Y = val;
                    w.RenderSettings.ScaleFactor = scale;
                });
            // The getter and the setter go through explicit casts between float and Angle, so a
            // value read and then written back arrives at the same angle.
            Rotation = new DelegatingPropertyType(w => (float)w.RenderSettings.Rotation,
                (w, val) => w.RenderSettings.Rotation = (Angle)val);
            // The color-scale channels are split into four properties so that R, G, B and A can
            // each be animated or masked separately.
            Red = new DelegatingPropertyType(w => w.RenderSettings.ColorScale.R,
                (w, val) =>
                {
                    var color = w.RenderSettings.ColorScale;
                    color.R = val;
                    w.RenderSettings.ColorScale = color;
                });
            Green = new DelegatingPropertyType(w => w.RenderSettings.ColorScale.G,
                (w, val) =>
                {
                    var color = w.RenderSettings.ColorScale;
                    color.G = val;
                    w.RenderSettings.ColorScale = color;
                });
            Blue = new DelegatingPropertyType(w => w.RenderSettings.ColorScale.B,
                (w, val) =>
                {
                    var color = w.RenderSettings.ColorScale;
                    color.B = val;
                    w.RenderSettings.ColorScale = color;
                });
            Alpha = new DelegatingPropertyType(w => w.RenderSettings.ColorScale.A,
                (w, val) =>
                {
                    var color = w.RenderSettings.ColorScale;
                    color.A = val;
                    w.RenderSettings.ColorScale = color;
                });
        }

        /// <summary>
        /// <see cref="IAnimatableProperty{T}" /> implementation that uses callbacks to get and set values.
        /// </summary>
        public partial class DelegatingPropertyType
        {
            /// <summary>
            /// Initializes a new instance of the <see cref="DelegatingPropertyType" /> class.
            /// </summary>
            /// <param name="getCurrentValue">The get current value callback.</param>
            /// <param name="setValue">The set value callback.</param>
            /// <exception cref="System.ArgumentNullException">getCurrentValue</exception>
            /// <exception cref="System.ArgumentNullException">setValue</exception>
            public DelegatingPropertyType(GetCurrentValueCallback getCurrentValue, SetValueCallback setValue)
            {
                // Null callbacks are rejected up front, so GetCurrentValue and SetValue can invoke
                // the delegates without checking.
                if (getCurrentValue == null)
                    throw new ArgumentNullException("getCurrentValue");
                if (setValue == null)
                    throw new ArgumentNullException("setValue");

                _getCurrentValue = getCurrentValue;
                _setValue = setValue;
            }

            #region IAnimatableProperty<Widget,float> Members

            /// <summary>
            /// The widget is passed straight through, which lets one shared instance serve any
            /// number of widgets.
            /// </summary>
            public float GetCurrentValue(Widget widget)
            {
                return _getCurrentValue(widget);
            }

            public void SetValue(Widget widget, float val)
            {
                _setValue(widget, val);
            }
            #endregion
        }

        #region Nested type: GuiSpriteVertexAlpha

        /// <summary>
        /// <see cref="Halfling.Gui.Components.Animation.IAnimatableProperty{T}" /> implementation for a <see cref="GuiSprite" />'s <see cref="GuiSprite.VertexColor" /> alpha channel.
        /// </summary>
        public partial class GuiSpriteVertexAlpha
        {
            /// <summary>
            /// The sprite is captured for the life of the object; every later call acts on it,
            /// whatever widget is passed in.
            /// </summary>
            public GuiSpriteVertexAlpha(GuiSprite guiSprite)
            {
                if (guiSprite == null) throw new ArgumentNullException("guiSprite");
                _guiSprite = guiSprite;
            }

            #region Base Method Overrides

            /// <summary>
            /// Equal only to another GuiSpriteVertexAlpha that wraps the same sprite reference; a
            /// GuiSpriteVertexRed on that sprite fails the cast and compares unequal.
            /// </summary>
            public override bool Equals(object obj)
            {
                var asAlpha = obj as GuiSpriteVertexAlpha;

                return asAlpha != null && ReferenceEquals(asAlpha._guiSprite, _guiSprite);
            }

            public override int GetHashCode()
            {
                // Equal instances wrap the same sprite, so they produce the same hash, which keeps
                // this consistent with Equals.
                return BASE_HASH ^ _guiSprite.GetHashCode();
            }
            #endregion

            #region IAnimatableProperty<Widget,float> Members

            /// <summary>
            /// The widget argument is unused; the value comes from the sprite stored at
            /// construction.
            /// </summary>
            public float GetCurrentValue(Widget widget)
            {
                return _guiSprite.VertexColor.A;
            }

            /// <summary>
            /// Read, change and write back the whole VertexColor, so only the alpha channel changes
            /// and R, G and B keep their values.
            /// </summary>
            public void SetValue(Widget widget, float val)
            {
                var vertCol = _guiSprite.VertexColor;
                vertCol.A = val;
                _guiSprite.VertexColor = vertCol;
            }
            #endregion

            /// <summary>
            /// BASE_HASH is computed once per type from a type-specific string, so the four channel
            /// types mix different constants into the hash even when they share a sprite.
            /// </summary>
            static GuiSpriteVertexAlpha()
            {
                BASE_HASH = "GuiSpriteVertexAlpha".GetHashCode();
            }
        }
        #endregion

        #region Nested type: GuiSpriteVertexBlue

        /// <summary>
        /// <see cref="Halfling.Gui.Components.Animation.IAnimatableProperty{T}" /> implementation for a <see cref="GuiSprite" />'s <see cref="GuiSprite.VertexColor" /> blue channel.
        /// </summary>
        public partial class GuiSpriteVertexBlue
        {
            /// <summary>
            /// Same binding rule as the alpha variant: one sprite for life, null rejected.
            /// </summary>
            public GuiSpriteVertexBlue(GuiSprite guiSprite)
            {
                if (guiSprite == null)
                    throw new ArgumentNullException("guiSprite");
                _guiSprite = guiSprite;
            }

            #region Base Method Overrides

            /// <summary>
            /// Matches only GuiSpriteVertexBlue instances that wrap the same sprite reference.
            /// </summary>
            public override bool Equals(object obj)
            {
                var asBlue = obj as GuiSpriteVertexBlue;

                return asBlue != null && ReferenceEquals(asBlue._guiSprite, _guiSprite);
            }

            public override int GetHashCode()
            {
                return BASE_HASH ^ _guiSprite.GetHashCode();
            }
            #endregion

            #region IAnimatableProperty<Widget,float> Members

            public float GetCurrentValue(Widget widget)
            {
                return _guiSprite.VertexColor.B;
            }

            /// <summary>
            /// Only the blue channel is replaced; the rest of VertexColor is written back
            /// unchanged.
            /// </summary>
            public void SetValue(Widget widget, float val)
            {
                var vertCol = _guiSprite.VertexColor;
                vertCol.B = val;
                _guiSprite.VertexColor = vertCol;
            }
            #endregion

            static GuiSpriteVertexBlue()
            {
                BASE_HASH = "GuiSpriteVertexBlue".GetHashCode();
            }
        }
        #endregion

        #region Nested type: GuiSpriteVertexGreen

        /// <summary>
        /// <see cref="Halfling.Gui.Components.Animation.IAnimatableProperty{T}" /> implementation for a <see cref="GuiSprite" />'s <see cref="GuiSprite.VertexColor" /> green channel.
        /// </summary>
        public partial class GuiSpriteVertexGreen
        {
            /// <summary>
            /// Bound to one sprite in the same way as the other channel types.
            /// </summary>
            public GuiSpriteVertexGreen(GuiSprite guiSprite)
            {
                if (guiSprite == null) throw new ArgumentNullException("guiSprite");
                _guiSprite = guiSprite;
            }

            #region Base Method Overrides

            /// <summary>
            /// Matches only GuiSpriteVertexGreen instances that wrap the same sprite reference.
            /// </summary>
            public override bool Equals(object obj)
            {
                var asGreen = obj as GuiSpriteVertexGreen;

                return asGreen != null && ReferenceEquals(asGreen._guiSprite, _guiSprite);
            }

            public override int GetHashCode()
            {
                return BASE_HASH ^ _guiSprite.GetHashCode();
            }
            #endregion

            #region IAnimatableProperty<Widget,float> Members

            public float GetCurrentValue(Widget widget)
            {
                return _guiSprite.VertexColor.G;
            }

            /// <summary>
            /// Only the green channel is replaced; the rest of VertexColor is written back
            /// unchanged.
            /// </summary>
            public void SetValue(Widget widget, float val)
            {
                var vertCol = _guiSprite.VertexColor;
                vertCol.G = val;
                _guiSprite.VertexColor = vertCol;
            }
            #endregion

            static GuiSpriteVertexGreen()
            {
                BASE_HASH = "GuiSpriteVertexGreen".GetHashCode();
            }
        }
        #endregion

        #region Nested type: GuiSpriteVertexRed

        /// <summary>
        /// <see cref="Halfling.Gui.Components.Animation.IAnimatableProperty{T}" /> implementation for a <see cref="GuiSprite" />'s <see cref="GuiSprite.VertexColor" /> red channel.
        /// </summary>
        public partial class GuiSpriteVertexRed
        {
            /// <summary>
            /// Bound to one sprite in the same way as the other channel types.
            /// </summary>
            public GuiSpriteVertexRed(GuiSprite guiSprite)
            {
                if (guiSprite == null) throw new ArgumentNullException("guiSprite");
                _guiSprite = guiSprite;
            }

            #region Base Method Overrides

            /// <summary>
            /// Matches only GuiSpriteVertexRed instances that wrap the same sprite reference.
            /// </summary>
            public override bool Equals(object obj)
            {
                var asRed = obj as GuiSpriteVertexRed;

                return asRed != null && ReferenceEquals(asRed._guiSprite, _guiSprite);
            }

            public override int GetHashCode()
            {
                return BASE_HASH ^ _guiSprite.GetHashCode();
            }
            #endregion

            #region IAnimatableProperty<Widget,float> Members

            public float GetCurrentValue(Widget widget)
            {
                return _guiSprite.VertexColor.R;
            }

            /// <summary>
            /// Only the red channel is replaced; the rest of VertexColor is written back unchanged.
            /// </summary>
            public void SetValue(Widget widget, float val)
            {
                var vertCol = _guiSprite.VertexColor;
                vertCol.R = val;
                _guiSprite.VertexColor = vertCol;
            }
            #endregion

            /// <summary>
            /// Seeds this type's hash from its own string, so it differs from the constants of the
            /// other three channel types.
            /// </summary>
            static GuiSpriteVertexRed()
            {
                BASE_HASH = "GuiSpriteVertexRed".GetHashCode();
            }
        }
        #endregion
    }
}

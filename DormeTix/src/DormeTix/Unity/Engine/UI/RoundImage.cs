/*
 * Draws a UI rectangle whose corner rounding, outline and shadow are set on a material, while the
 * mesh holds only one or two plain quads. Start creates the material from the shader path in
 * UIDefine, and GetModifiedMaterial writes size, per-corner radii, colors and softness into it
 * each time Unity rebuilds the material. The setters mark the material dirty, and also mark
 * vertices dirty for the enable switches and shadow distances. Radii come from ratio times the
 * shorter side or from the radius vector, are masked per corner by the Corner flags, and with
 * relative on are scaled so neighbouring corners fit each edge.
 */
using System.Linq;
using DormeTix.CSharp.System;
using UnityEngine;
using UnityEngine.UI;

namespace DormeTix.Unity.Engine.UI 
{
    /// <summary>
    /// 각 꼭짓점마다 원의 반지름처럼 둥글게 모서리를 라운딩 처리할 수 있는 이미지.
    /// </summary>
    [RequireComponent(typeof(CanvasRenderer))]
    [ExecuteInEditMode]
    public class RoundImage : MaskableGraphic
    {
        /// <summary>
        /// The default XYZW rounds all four corners; each flag bit keeps or zeroes the matching
        /// radius component in ConfirmRadius.
        /// </summary>
        [SerializeField] private Corner _corner = Corner.XYZW;
        /// <summary>
        /// 라운딩 적용을 시킬 꼭짓점을 설정합니다.
        /// </summary>
        public Corner corner
        {
            get => _corner;
            set
            {
                // The material is rebuilt only when SetStruct returns true; the other guarded
                // setters follow the same pattern.
                if (_corner.SetStruct(value))
                {
                    ConfirmRadius();

                    SetMaterialDirty();
                }
            }
        }

        /// <summary>
        /// When true, CalcRadius scales radii down so two neighbouring corners never take more than
        /// the edge between them.
        /// </summary>
        [SerializeField] private bool _relative = true;
        /// <summary>
        /// 라운딩 처리를 사이즈에 대한 상대적으로 적용할 지 설정합니다.
        /// </summary>
        public bool relative
        {
            get => _relative;
            set
            {
                if (_relative.SetStruct(value))
                {
                    SetMaterialDirty();
                }
            }
        }
        
        /// <summary>
        /// Added to both the width and the height sent to the shader as _Width and _Height, while
        /// the mesh keeps the rect's own size.
        /// </summary>
        [SerializeField] private float _fill;
        /// <summary>
        /// 이미지의 여분 픽셀 설정. 이 값이 0이면 이미지 사이즈와 이미지를 그리는 MeshRenderer의 사이즈가 같음.<para/>
        /// 값이 커짐에 따라 라운드 진행률이 작아지는 특징이 있음.
        /// </summary>
        public float fill
        {
            get => _fill;
            set
            {
                if (_fill.SetStruct(value))
                {
                    SetMaterialDirty();
                }
            }
        }
        
        /// <summary>
        /// Chooses the radius source in ConfirmRadius: true uses ratio times the shorter rect side
        /// for every corner, false uses the radius vector.
        /// </summary>
        [SerializeField] private bool _useRatio = true;
        /// <summary>
        /// 라운딩 처리를 비율으로 적용할 지 설정합니다.
        /// </summary>
        public bool useRatio
        {
            get => _useRatio;
            set
            {
                if (_useRatio.SetStruct(value))
                {
                    SetMaterialDirty();
                }
            }
        }

        /// <summary>
        /// With the default 0.5 and useRatio on, a 200 by 100 rect gets radius 50 at each enabled
        /// corner, half the shorter side.
        /// </summary>
        [Range(0, 1)]
        [SerializeField] private float _ratio = 0.5f;
        /// <summary>
        /// 라운딩 처리를 비율으로 설정합니다.<para/>
        /// 값이 0에 가까울 수록 모서리계수가 직각으로 적용됩니다.
        /// </summary>
        public float ratio
        {
            get => _ratio;
            set
            {
                if (_ratio.SetStruct(value))
                {
                    ConfirmRadius();

                    SetMaterialDirty();
                }
            }
        }

        /// <summary>
        /// Used only while useRatio is false; components x, y, z and w pair with corners X, Y, Z
        /// and W.
        /// </summary>
        [Vector4Min(0f, 0f, 0f, 0f)]
        [SerializeField] private Vector4 _radius;
        /// <summary>
        /// 라운딩 계수를 설정합니다.
        /// </summary>
        public Vector4 radius
        {
            get => _radius;
            set
            {
                if (_radius.SetStruct(value))
                {
                    SetMaterialDirty();
                }
            }
        }

        /// <summary>모서리계수.</summary>
        public float x
        {
            get => _radius.x;
            set
            {
                // Unlike the guarded setters, these component setters mark the material dirty even
                // when the value does not change.
                _radius.x = value;
                SetMaterialDirty();
            }
        }

        /// <summary>모서리계수.</summary>
        public float y
        {
            get => _radius.y;
            set
            {
                _radius.y = value;
                SetMaterialDirty();
            }
        }

        /// <summary>모서리계수.</summary>
        public float z
        {
            get => _radius.z;
            set
            {
                _radius.z = value;
                SetMaterialDirty();
            }
        }

        /// <summary>모서리계수.</summary>
        public float w
        {
            get => _radius.w;
            set
            {
                _radius.w = value;
                SetMaterialDirty();
            }
        }
        
        /// <summary>
        /// Overridden because the tint reaches the shader as _MainColor in GetModifiedMaterial, not
        /// through vertex colors, which OnPopulateMesh fixes to white and black, so a new color
        /// needs a material rebuild.
        /// </summary>
        public override Color color
        {
            get => base.color;
            set
            {
                base.color = value;

                SetMaterialDirty();
            }
        }

        [FloatMin(0)]
        [SerializeField] private float _thickness;

        /// <summary>
        /// 이미지의 라인 두께를 설정합니다.<para/>
        /// 기본값 = 0
        /// </summary>
        public float thickness
        {
            get => _thickness;
            set
            {
                if (_thickness.SetStruct(value))
                {
                    SetMaterialDirty();
                }
            }
        }

        /// <summary>
        /// Sent to the shader inverted: the default 1 gives _Softness 1, and 4 gives 0.25.
        /// </summary>
        [FloatMin(0)]
        [SerializeField] private float _softness = 1f;
        /// <summary>
        /// UI 화면 상의 픽셀당 번짐 수 설정.<para/>
        /// 값이 커질 수록 부드러움.
        /// </summary>
        public float softness
        {
            get => _softness;
            set
            {
                if (_softness.SetStruct(value))
                {
                    SetMaterialDirty();
                }
            }
        }
        
        [SerializeField] private bool _outlineEnable;
        /// <summary>
        /// 이미지의 아웃라인을 표시할 지 설정합니다.
        /// </summary>
        public bool outlineEnable
        {
            get => _outlineEnable;
            set
            {
                if (_outlineEnable.SetStruct(value))
                {
                    SetVerticesDirty();
                    SetMaterialDirty();
                }
            }
        }

        [SerializeField] private Color _outlineColor = Color.white;
        /// <summary>
        /// 이미지의 아웃라인 색상.
        /// </summary>
        public Color outlineColor
        {
            get => _outlineColor;
            set
            {
                if (_outlineColor.SetStruct(value))
                {
                   SetMaterialDirty();
                }
            }
        }

        [FloatMin(0)]
        [SerializeField] private float _outlineThickness;
        /// <summary>
        /// 이미지의 아웃라인 라인 두께를 설정합니다.<para/>
        /// 기본값 = 0
        /// </summary>
        public float outlineThickness
        {
            get => _outlineThickness;
            set
            {
                if (_outlineThickness.SetStruct(value))
                {
                    SetMaterialDirty();
                }
            }
        }
        
        [SerializeField] private bool _shadowEnable;
        /// <summary>
        /// 이미지의 그림자 여부.
        /// </summary>
        public bool shadowEnable
        {
            get => _shadowEnable;
            set
            {
                if (_shadowEnable.SetStruct(value))
                {
                    // Vertices are rebuilt as well because OnPopulateMesh adds the shadow quad
                    // only while this is on.
                    SetVerticesDirty();
                    SetMaterialDirty();
                }
            }
        }

        [SerializeField] private Color _shadowColor = Color.black;
        /// <summary>
        /// 이미지의 그림자 색상.
        /// </summary>
        public Color shadowColor
        {
            get => _shadowColor;
            set
            {
                if (_shadowColor.SetStruct(value))
                {
                    SetMaterialDirty();
                }
            }
        }

        /// <summary>
        /// Sent inverted as _ShadowSoftness, so the default 3 gives about 0.333.
        /// </summary>
        [FloatMin(0)]
        [SerializeField] private float _shadowSoftness = 3f;
        /// <summary>
        /// 이미지의 그림자 번지는 정도설정.<para/>
        /// 값이 클 수록 부드러워짐.
        /// </summary>
        public float shadowSoftness
        {
            get => _shadowSoftness;
            set
            {
                if (_shadowSoftness.SetStruct(value))
                {
                    SetMaterialDirty();
                }
            }
        }

        /// <summary>
        /// Added to the rect's min corner to place the shadow quad's lower-left corner, so negative
        /// values push it left and down.
        /// </summary>
        [SerializeField] private Vector2 _shadowDistanceMin = Vector2.zero;
        /// <summary>
        /// 이미지의 그림자 MeshRenderer 사이즈 설정. 음수로 설정 시 그림자가 잘림.
        /// </summary>
        public Vector2 shadowDistanceMin
        {
            get => _shadowDistanceMin;
            set
            {
                if (_shadowDistanceMin.SetStruct(value))
                {
                    SetVerticesDirty();
                    SetMaterialDirty();
                }
            }
        }

        /// <summary>
        /// Added to the rect's max corner to place the shadow quad's upper-right corner.
        /// </summary>
        [SerializeField] private Vector2 _shadowDistanceMax = Vector2.zero;
        /// <summary>
        /// 이미지의 그림자 MeshRenderer 사이즈 설정.
        /// </summary>
        public Vector2 shadowDistanceMax
        {
            get => _shadowDistanceMax;
            set
            {
                if (_shadowDistanceMax.SetStruct(value))
                {
                    SetVerticesDirty();
                    SetMaterialDirty();
                }
            }
        }

        // 캐시 최적화용.
        private Vector2 _size = Vector2.zero;
        
        /// <summary>
        /// Each image gets its own material instance here; until then, a material whose shader has
        /// another name passes through GetModifiedMaterial untouched.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            
            // 런타임 시 머티리얼 생성과 할당.
            material = new Material(Shader.Find(UIDefine.PATH_SHADER_UI_ROUNDIMAGE));
        }

        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            // Width and height feed _Width, _Height and the relative radius scaling, so a size
            // change rebuilds the material; comparing with the cached size skips calls where the
            // size stayed the same.
            if (_size.SetStruct(rectTransform.rect.size))
            {                
                SetMaterialDirty();
            }
        }

        /// <summary>
        /// The mesh only bounds the shape with plain quads; rounding, outline and softness are left
        /// to the material settings.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper toFill)
        {
            toFill.Clear();

            Rect rect = rectTransform.rect;
            // Both quads use UVs from 0 to 1, running from their lower-left to their upper-right
            // corner.
            Vector4 texCoords = new Vector4(0, 0, 1, 1);

            Vector2 min = rect.min;
            Vector2 max = rect.max;

            if (shadowEnable)
            {
                // The shadow quad is added first so its triangles come before the image's.
                // Example: a rect from (-50,-50) to (50,50) with shadowDistanceMin (-5,-10) and
                // shadowDistanceMax (5,0) gives a shadow quad from (-55,-60) to (55,50).
                AddQuad(toFill, min + shadowDistanceMin, max + shadowDistanceMax, texCoords, Color.black);
            }

            // The image quad is the rect itself; its white vertex color against the shadow quad's
            // black is the only per-vertex difference between the two.
            AddQuad(toFill, rect.min, rect.max, texCoords, Color.white);
        }

        private static void AddQuad(
            VertexHelper vertexHelper,
            Vector2 minV,
            Vector2 maxV,
            Vector4 uv,
            Color32 color)
        {
            AddQuad(vertexHelper, new Vector4(minV.x, minV.y, maxV.x, maxV.y), uv, color);
        }

        private static void AddQuad(
            VertexHelper vertexHelper,
            Vector4 v, // min x, y / max z, w 
            Vector4 uv,
            Color32 color)
        {
            // Vertices go lower-left, upper-left, upper-right, lower-right, and indices are offset
            // by the current vertex count so a second quad's triangles point at its own vertices.
            int startIndex = vertexHelper.currentVertCount;
            vertexHelper.AddVert(new Vector3(v.x, v.y), color, new Vector2(uv.x, uv.y));
            vertexHelper.AddVert(new Vector3(v.x, v.w), color, new Vector2(uv.x, uv.w));
            vertexHelper.AddVert(new Vector3(v.z, v.w), color, new Vector2(uv.z, uv.w));
            vertexHelper.AddVert(new Vector3(v.z, v.y), color, new Vector2(uv.z, uv.y));
            // Triangles 0-1-2 and 2-3-0 share the upper-right to lower-left diagonal and have the
            // same winding.
            vertexHelper.AddTriangle(startIndex, startIndex + 1, startIndex + 2);
            vertexHelper.AddTriangle(startIndex + 2, startIndex + 3, startIndex);
        }

        private Vector4 ConfirmRadius()
        {
            Vector4 value = useRatio ? Vector4.one * CalcRadiusFromRatio() : radius;
            // Component i keeps its value when bit 3 - i of corner is set, so X (0b1000) guards x
            // and W (0b0001) guards w. Example: corner XZ (0b1010) with a ratio radius of 50 gives
            // (50, 0, 50, 0).
            for (int i = 0; i < 4; i++) value[i] *= ((byte) corner >> (3 - i)) & 1;
            return value;
        }

        private float CalcRadiusFromRatio()
        {
            Rect rect = rectTransform.rect;

            // Max with 0 keeps the result non-negative if the width, height or ratio is negative.
            return Mathf.Max(0, Mathf.Min(rect.width, rect.height) * ratio);
        }
        
        private Vector4 CalcRadius()
        {
            var radius = ConfirmRadius();
            radius = new Vector4(
                Mathf.Max(0, radius.x), Mathf.Max(0, radius.y),
                Mathf.Max(0, radius.z), Mathf.Max(0, radius.w));

            if (relative)
            {
                Rect rect = rectTransform.rect;
                // Each term divides an edge by the two radii touching it: x+y and z+w across the
                // width, x+w and z+y across the height; the trailing 1 means radii only shrink.
                // Example: a 100 by 60 rect with every radius 40 gives 1.25, 1.25, 0.75, 0.75 and
                // 1, so all radii become 30. A pair summing to zero divides a positive side into
                // positive infinity and does not constrain.
                float ratio = Mathf.Min(
                    rect.width / (radius.x + radius.y), rect.width / (radius.z + radius.w),
                    rect.height / (radius.x + radius.w), rect.height / (radius.z + radius.y),
                    1);
                radius *= ratio;
            }

            return radius;
        }
        
        public override Material GetModifiedMaterial(Material baseMaterial)
        {
            // The base call may return a masking copy, so every property is written to m rather
            // than to baseMaterial.
            Material m = base.GetModifiedMaterial(baseMaterial);
            // Only materials built from the RoundImage shader receive the settings; any other is
            // returned as the base produced it.
            if (baseMaterial.shader.name != UIDefine.PATH_SHADER_UI_ROUNDIMAGE)
                return m;

            Rect rect = rectTransform.rect;
            
            // Example: a 200 by 100 rect with fill 4 sends 204 and 104.
            m.SetFloat("_Width", rect.width + fill);
            m.SetFloat("_Height", rect.height + fill);
            m.SetVector("_Radius", CalcRadius());
            m.SetColor("_MainColor", color);
            
            m.SetFloat("_Thickness", Mathf.Max(_thickness, 0));

            m.SetFloat("_Softness", Mathf.Max(1/_softness, 0));

            // Shadow Setting
            if (_shadowEnable)
            {
                // Keywords switch the shader features; color and softness are written only while
                // enabled, so a disabled shadow leaves its earlier values on the material, and the
                // outline below works the same way.
                m.EnableKeyword("SHADOW_ON");
                m.SetColor("_ShadowColor", _shadowColor);
                m.SetFloat("_ShadowSoftness", 1/_shadowSoftness);
            }
            else
            {
                m.DisableKeyword("SHADOW_ON");
            }

            // Outline Setting
            if (_outlineEnable)
            {
                m.EnableKeyword("OUTLINE_ON");
                m.SetColor("_OutlineColor", _outlineColor);
                m.SetFloat("_OutlineThickness", _outlineThickness);
            }
            else
            {
                m.DisableKeyword("OUTLINE_ON");
            }

            return m;
        }

        /// <summary>
        /// 이미지의 라운딩 처리를 각 꼭짓점마다 선택적으로 처리하는 열거형
        /// </summary>
        public enum Corner : byte
        {
            /// <summary>
            /// Bits run from X high to W low so that ConfirmRadius can map flag bit 3 - i to radius
            /// component i.
            /// </summary>
            X = 0b1000, /* 0b1000 *//* 왼쪽 위 꼭짓점 */
            Y = 0b100,  /* 0b0100 *//* 오른쪽 위 꼭짓점 */
            Z = 0b10,   /* 0b0010 *//* 오른쪽 아래 꼭짓점 */
            W = 0b1,    /* 0b0001 *//* 왼쪽 아래 꼭짓점 */
            XY = X | Y, /* 0b1100 *//* 윗쪽 두 꼭짓점 */
            XW = X | W, /* 0b1001 *//* 왼쪽 두 꼭짓점 */
            XZ = X | Z, /* 0b1010 *//* 대각선 방향 두 꼭짓점 */
            YZ = Y | Z, /* 0b0110 *//* 대각선 방향 두 꼭짓점 */
            YW = Y | W, /* 0b0101 *//* 대각선 방향 두 꼭짓점 */
            ZW = Z | W, /* 0b0011 *//* 아랫쪽 두 꼭짓점 */
            XYZ = X | Y | Z,  /* 0b1110 *//* 세 꼭짓점 */
            XYW = X | Y | W,  /* 0b1101 *//* 세 꼭짓점 */
            XZW = X | Z | W,  /* 0b1011 *//* 세 꼭짓점 */
            YZW = Y | Z | W,  /* 0b0111 *//* 세 꼭짓점 */
            XYZW = X | Y | Z | W /* 0b1111 *//* 네 꼭짓점 */
        }
    }
}

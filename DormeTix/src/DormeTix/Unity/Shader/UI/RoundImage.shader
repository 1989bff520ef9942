// The material of DormeTix.Unity.Engine.UI.RoundImage: a box with rounded corners drawn from its signed distance.
// _Radius per corner (x top left, y top right, z bottom right, w bottom left), _Thickness > 0 draws a ring,
// OUTLINE_ON an inner band in _OutlineColor, SHADOW_ON the shadow quad (the one RoundImage adds first, black vertices).
Shader "DormeTix/Unity/Shader/UI/RoundImage"
{
    Properties
    {
        [PerRendererData] _MainTex ("Texture", 2D) = "white" {}
        _MainColor ("Color", Color) = (1, 1, 1, 1)
        _Width ("Width", Float) = 100
        _Height ("Height", Float) = 100
        _Radius ("Radius", Vector) = (0, 0, 0, 0)
        _Thickness ("Thickness", Float) = 0
        _Softness ("Softness", Float) = 1
        _OutlineColor ("Outline Color", Color) = (1, 1, 1, 1)
        _OutlineThickness ("Outline Thickness", Float) = 0
        _ShadowColor ("Shadow Color", Color) = (0, 0, 0, 1)
        _ShadowSoftness ("Shadow Softness", Float) = 0.33
    }

    SubShader
    {
        Tags { "Queue" = "Transparent" "IgnoreProjector" = "True" "RenderType" = "Transparent" "PreviewType" = "Plane" }
        Cull Off
        Lighting Off
        ZWrite Off
        ZTest [unity_GUIZTestMode]
        Blend SrcAlpha OneMinusSrcAlpha

        Pass
        {
            CGPROGRAM
            #pragma vertex vert
            #pragma fragment frag
            #pragma multi_compile __ SHADOW_ON
            #pragma multi_compile __ OUTLINE_ON
            #include "UnityCG.cginc"

            struct appdata
            {
                float4 vertex : POSITION;
                float4 color : COLOR;
                float2 uv : TEXCOORD0;
            };

            struct v2f
            {
                float4 pos : SV_POSITION;
                float4 color : COLOR;
                float2 uv : TEXCOORD0;
            };

            sampler2D _MainTex;
            float4 _MainColor, _OutlineColor, _ShadowColor, _Radius;
            float _Width, _Height, _Thickness, _Softness, _OutlineThickness, _ShadowSoftness;

            v2f vert(appdata v)
            {
                v2f o;
                o.pos = UnityObjectToClipPos(v.vertex);
                o.color = v.color;
                o.uv = v.uv;
                return o;
            }

            // Distance in pixels from p to the box of half size h centred at 0, negative inside.
            float RoundBox(float2 p, float2 h, float4 radius)
            {
                float r = p.x < 0 ? (p.y > 0 ? radius.x : radius.w) : (p.y > 0 ? radius.y : radius.z);
                float2 q = abs(p) - h + r;
                return min(max(q.x, q.y), 0) + length(max(q, 0)) - r;
            }

            fixed4 frag(v2f i) : SV_Target
            {
                float2 size = float2(_Width, _Height);
                float d = RoundBox((i.uv - 0.5) * size, size * 0.5, _Radius);
            #ifdef SHADOW_ON
                if (i.color.r < 0.5)
                    return fixed4(_ShadowColor.rgb, _ShadowColor.a * saturate(-d * _ShadowSoftness));
            #endif
                fixed4 color = _MainColor * tex2D(_MainTex, i.uv);
            #ifdef OUTLINE_ON
                color = lerp(color, _OutlineColor, saturate(0.5 + (d + _OutlineThickness) * _Softness));
            #endif
                float alpha = saturate(0.5 - d * _Softness);
                if (_Thickness > 0)
                    alpha *= saturate(0.5 + (d + _Thickness) * _Softness);
                color.a *= alpha;
                return color;
            }
            ENDCG
        }
    }
}

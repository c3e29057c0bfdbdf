/*
 * Holds two HLSL effect sources as strings, each with one technique named like its field and
 * compiled for vertex and pixel shader model 2.0. Both share the same vertex stage and a texture
 * lookup with alpha clipping. They differ only in whether the pixel color is scaled by a two-sided
 * directional light term. Each declares Projection, World, View, Matrix and the sampler baseMap
 * for the host to set before drawing.
 */
namespace Geo3D
{
    public static class Shaders
    {
        /// <summary>
        /// The vertex stage multiplies the position as a row vector by World, then View, then
        /// Projection, and passes the normal on in TEXCOORD1 for the pixel stage to read. Pixels
        /// whose sampled alpha is below 0.1 are discarded. The light direction (0,0,-1) and its
        /// negative are transformed by Matrix; w is 0, so any translation in Matrix has no effect.
        /// As the two lights are opposites, the larger dot product equals the absolute value, so
        /// -0.6 gives 0.6. That factor scales RGB, alpha stays as sampled, and saturate clamps to
        /// 0..1.
        /// </summary>
        public static string ShadingBlend = @"sampler2D baseMap;
                                matrix Projection;
                                matrix World;
                                matrix View;
                                matrix Matrix;
                                struct VS_INPUT
                                {
                                  float4 Position : POSITION0;
                                  float2 Texcoord : TEXCOORD0;
                                  float3 Normal   : NORMAL0;
                                };
                                struct VS_OUTPUT
                                {
                                  float4 Position : POSITION0;
                                  float2 Texcoord : TEXCOORD0;
                                  float3 Normal   : TEXCOORD1;
                                };
                                struct PS_INPUT 
                                {
                                  float2 Texcoord : TEXCOORD0;
                                  float3 Normal   : TEXCOORD1;
                                };
                                VS_OUTPUT VertexShader(VS_INPUT Input)
                                {
                                  VS_OUTPUT Output;
                                  Output.Position = mul(Input.Position, World);
                                  Output.Position = mul(Output.Position, View);
                                  Output.Position = mul(Output.Position, Projection);
                                  Output.Texcoord = Input.Texcoord;
                                  Output.Normal = Input.Normal;
                                  return Output;
                                }
                                float4 PixelShader(PS_INPUT Input) : COLOR0
                                {
                                  float4 color;
                                  color = tex2D(baseMap, Input.Texcoord);
                                  clip(color.a - 0.1f);
                                  float4 lightDir = float4(0, 0, -1, 0);
                                  float4 Light1 = mul(lightDir, Matrix); 
                                  float4 Light2 = mul(-lightDir, Matrix); 
                                  float angle1 = dot(Input.Normal, (float3)Light1);
                                  float angle2 = dot(Input.Normal, (float3)Light2);
                                  return saturate(color * float4(max(angle1, angle2), max(angle1, angle2), max(angle1, angle2), 1));
                                }
                                technique ShadingBlend
                                {
                                  pass Pass0
                                  {
                                    VertexShader = compile vs_2_0 VertexShader();
                                    PixelShader = compile ps_2_0 PixelShader();
                                  }
                                }";

        /// <summary>
        /// Same vertex stage and alpha clip as ShadingBlend, but the sampled color is returned
        /// clamped to 0..1 with no light factor. Matrix and the normal are declared and passed
        /// along but play no part in the color.
        /// </summary>
        public static string NoShadingBlend = @"sampler2D baseMap;
                                matrix Projection;
                                matrix World;
                                matrix View;
                                matrix Matrix;
                                struct VS_INPUT
                                {
                                  float4 Position : POSITION0;
                                  float2 Texcoord : TEXCOORD0;
                                  float3 Normal   : NORMAL0;
                                };
                                struct VS_OUTPUT
                                {
                                  float4 Position : POSITION0;
                                  float2 Texcoord : TEXCOORD0;
                                  float3 Normal   : TEXCOORD1;
                                };
                                struct PS_INPUT 
                                {
                                  float2 Texcoord : TEXCOORD0;
                                  float3 Normal   : TEXCOORD1;
                                };
                                VS_OUTPUT VertexShader(VS_INPUT Input)
                                {
                                  VS_OUTPUT Output;
                                  Output.Position = mul(Input.Position, World);
                                  Output.Position = mul(Output.Position, View);
                                  Output.Position = mul(Output.Position, Projection);
                                  Output.Texcoord = Input.Texcoord;
                                  Output.Normal = Input.Normal;
                                  return Output;
                                }
                                float4 PixelShader(PS_INPUT Input) : COLOR0
                                {
                                  float4 color;
                                  color = tex2D(baseMap, Input.Texcoord);
                                  clip(color.a - 0.1f);
                                  return saturate(color);
                                }
                                technique NoShadingBlend
                                {
                                  pass Pass0
                                  {
                                    VertexShader = compile vs_2_0 VertexShader();
                                    PixelShader = compile ps_2_0 PixelShader();
                                  }
                                }";
    }
}

// Team colour for models: texels close to magenta, the marker colour, take TargetColor at their brightness.
// Units set World, WorldViewProjection and DiffuseTexture; the plain model path sets World, View,
// Projection and Texture, so those are declared too.

float4x4 World;
float4x4 View;
float4x4 Projection;
float4x4 WorldViewProjection;
float3 TargetColor = float3(1, 1, 1);
texture Texture;
texture DiffuseTexture;

sampler Diffuse = sampler_state { Texture = <DiffuseTexture>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Wrap; AddressV = Wrap; };

struct VertexIn
{
    float4 Position : POSITION0;
    float3 Normal : NORMAL0;
    float2 TexCoord : TEXCOORD0;
};

struct VertexOut
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float Light : TEXCOORD1;
};

VertexOut ReplaceVS(VertexIn input)
{
    VertexOut output;
    output.Position = mul(input.Position, WorldViewProjection);
    float3 normal = normalize(mul(input.Normal, (float3x3)World));
    output.Light = 0.4 + 0.6 * saturate(dot(normal, normalize(float3(0.5, 1, 0.3))));
    output.TexCoord = input.TexCoord;
    return output;
}

float4 ReplacePS(VertexOut input) : COLOR0
{
    float4 texel = tex2D(Diffuse, input.TexCoord);
    float3 color = texel.rgb;
    if (distance(texel.rgb, float3(1, 0, 1)) < 0.4)
        color = TargetColor * (texel.r + texel.b) * 0.5;
    return float4(color * input.Light, texel.a);
}

technique ReplaceColor
{
    pass P0
    {
        VertexShader = compile vs_2_0 ReplaceVS();
        PixelShader = compile ps_2_0 ReplacePS();
    }
}

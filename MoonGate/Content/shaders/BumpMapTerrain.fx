// Terrain: four colour layers blended by the vertex weights, each with its normal map, lit by one point light.

float4x4 wvp;
float4x4 world;
float3 EyePosition;
float3 LightPosition;
float tileSizeMod = 1;

texture LayerMap0;
texture LayerMap1;
texture LayerMap2;
texture LayerMap3;
texture BumpMap0;
texture BumpMap1;
texture BumpMap2;
texture BumpMap3;

sampler Layer0 = sampler_state { Texture = <LayerMap0>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Wrap; AddressV = Wrap; };
sampler Layer1 = sampler_state { Texture = <LayerMap1>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Wrap; AddressV = Wrap; };
sampler Layer2 = sampler_state { Texture = <LayerMap2>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Wrap; AddressV = Wrap; };
sampler Layer3 = sampler_state { Texture = <LayerMap3>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Wrap; AddressV = Wrap; };
sampler Bump0 = sampler_state { Texture = <BumpMap0>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Wrap; AddressV = Wrap; };
sampler Bump1 = sampler_state { Texture = <BumpMap1>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Wrap; AddressV = Wrap; };
sampler Bump2 = sampler_state { Texture = <BumpMap2>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Wrap; AddressV = Wrap; };
sampler Bump3 = sampler_state { Texture = <BumpMap3>; MinFilter = Linear; MagFilter = Linear; MipFilter = Linear; AddressU = Wrap; AddressV = Wrap; };

struct VertexIn
{
    float4 Position : POSITION0;
    float3 Normal : NORMAL0;
    float2 TexCoord : TEXCOORD0;
    float3 Tangent : TANGENT0;
    float4 Weights : TEXCOORD1;
};

struct VertexOut
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float4 Weights : TEXCOORD1;
    float3 LightDir : TEXCOORD2;
    float3 ViewDir : TEXCOORD3;
};

VertexOut TerrainVS(VertexIn input)
{
    VertexOut output;
    output.Position = mul(input.Position, wvp);
    float3 worldPos = mul(input.Position, world).xyz;

    // World to tangent space: rows are tangent, binormal, normal
    float3 n = normalize(mul(input.Normal, (float3x3)world));
    float3 b = normalize(cross(n, mul(input.Tangent, (float3x3)world)));
    float3x3 toTangent = float3x3(cross(b, n), b, n);
    output.LightDir = mul(toTangent, LightPosition - worldPos);
    output.ViewDir = mul(toTangent, EyePosition - worldPos);

    output.TexCoord = input.TexCoord * tileSizeMod;
    output.Weights = input.Weights;
    return output;
}

float4 TerrainPS(VertexOut input) : COLOR0
{
    float2 uv = input.TexCoord;
    float4 w = input.Weights;
    float3 color = tex2D(Layer0, uv).rgb * w.x + tex2D(Layer1, uv).rgb * w.y
        + tex2D(Layer2, uv).rgb * w.z + tex2D(Layer3, uv).rgb * w.w;
    float3 bump = tex2D(Bump0, uv).rgb * w.x + tex2D(Bump1, uv).rgb * w.y
        + tex2D(Bump2, uv).rgb * w.z + tex2D(Bump3, uv).rgb * w.w;

    float3 normal = normalize(bump * 2 - 1);
    float3 light = normalize(input.LightDir);
    float3 view = normalize(input.ViewDir);
    float diffuse = saturate(dot(normal, light));
    float specular = pow(saturate(dot(reflect(-light, normal), view)), 16) * 0.2;
    return float4(color * (0.3 + 0.7 * diffuse) + specular, 1);
}

technique BumpMapTerrain
{
    pass P0
    {
        VertexShader = compile vs_2_0 TerrainVS();
        PixelShader = compile ps_2_0 TerrainPS();
    }
}

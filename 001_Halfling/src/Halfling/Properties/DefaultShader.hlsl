// DefaultShader: the shader GraphicsManager.InitDefaultShader creates (HalflingCore.Properties.Resources.DefaultShader,
// entry points "vert" and "pix"). Draws vertices with their color times _color, textured with _texture.
// Constant names are the built-in ones (BuiltinShaderConstantIDs); a texture's sampler is named <texture>_SS.

cbuffer HalflingConstants
{
	row_major float4x4 _transform;
	float4 _color;
};

Texture2D _texture;
SamplerState _texture_SS;

struct VertIn
{
	float3 position : POSITION;
	float4 color : COLOR;
	float2 uv : TEXCOORD;
};

struct PixIn
{
	float4 position : SV_POSITION;
	float4 color : COLOR;
	float2 uv : TEXCOORD;
};

PixIn vert(VertIn input)
{
	PixIn output;
	output.position = mul(float4(input.position, 1.0f), _transform);
	output.color = input.color * _color;
	output.uv = input.uv;
	return output;
}

float4 pix(PixIn input) : SV_TARGET
{
	return _texture.Sample(_texture_SS, input.uv) * input.color;
}

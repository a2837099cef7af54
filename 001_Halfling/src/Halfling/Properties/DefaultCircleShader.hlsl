// DefaultCircleShader: the shader CircleRenderer draws with (HalflingCore.Properties.Resources.DefaultCircleShader,
// entry points "vert" and "pix"). CircleRenderer builds its ring from inner vertices on the unit circle and outer
// vertices at twice that; the vertex shader places them at _innerRadius and _innerRadius + _thickness.

cbuffer HalflingConstants
{
	row_major float4x4 _transform;
	float4 _color;
	float _innerRadius;
	float _thickness;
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
	float len = length(input.position.xy);
	float2 dir = input.position.xy / len;
	float radius = _innerRadius + (len - 1.0f) * _thickness;
	output.position = mul(float4(dir * radius, input.position.z, 1.0f), _transform);
	output.color = input.color * _color;
	output.uv = input.uv;
	return output;
}

float4 pix(PixIn input) : SV_TARGET
{
	return _texture.Sample(_texture_SS, input.uv) * input.color;
}

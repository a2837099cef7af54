// DefaultParticleShader: the shader StandardParticleQuadRenderer draws with when none is set
// (HalflingCore.Properties.Resources.DefaultParticleShader, entry points "vert" and "pix"). Each corner of a particle's
// quad comes from six interleaved arrays (ParticleVertices.cs): the center, the corner's offset, scale, rotation, color
// and texture coordinate; the corner is placed at center + offset * _baseSize * scale, rotated clockwise by rotation.

cbuffer HalflingConstants
{
	row_major float4x4 _transform;
	float4 _color;
	float2 _baseSize;
};

Texture2D _texture;
SamplerState _texture_SS;

struct VertIn
{
	float2 center : POSITION;
	float2 offset : TEXCOORD1;
	float scale : TEXCOORD2;
	float rotation : TEXCOORD3;
	float4 color : COLOR;
	float2 uv : TEXCOORD0;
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
	float2 corner = input.offset * _baseSize * input.scale;
	float s = sin(input.rotation);
	float c = cos(input.rotation);
	float2 rotated = float2(corner.x * c - corner.y * s, corner.x * s + corner.y * c);
	output.position = mul(float4(input.center + rotated, 0.0f, 1.0f), _transform);
	output.color = input.color * _color;
	output.uv = input.uv;
	return output;
}

float4 pix(PixIn input) : SV_TARGET
{
	return _texture.Sample(_texture_SS, input.uv) * input.color;
}

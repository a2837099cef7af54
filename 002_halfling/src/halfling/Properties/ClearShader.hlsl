// ClearShader: fills the covered area with the vertex color. D3D11GraphicsManager.Clear draws one quad with it when
// the viewport or clipper does not cover the whole render target (ClearRenderTargetView cannot clear part of it).

cbuffer HalflingConstants
{
	row_major float4x4 _transform;
};

struct VertIn
{
	float3 position : POSITION;
	float4 color : COLOR;
};

struct PixIn
{
	float4 position : SV_POSITION;
	float4 color : COLOR;
};

PixIn vert(VertIn input)
{
	PixIn output;
	output.position = mul(float4(input.position, 1.0f), _transform);
	output.color = input.color;
	return output;
}

float4 pix(PixIn input) : SV_TARGET
{
	return input.color;
}

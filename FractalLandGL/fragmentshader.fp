#version 140

uniform sampler2D GrassTex;
uniform sampler2D SnowTex;
uniform sampler2D WaterTex;
uniform vec3 lightDir;
uniform float maxHeight;
uniform int waterOn = 0;
uniform float wateramount = 0.0;

in vec3 normal;
in vec2 tex_coord;
in float height;

out vec4 fragColor;

void main(void)
{
    // the same water height as the vertex shader; flattened points lie exactly on it
    float heightPerPercent = (maxHeight)/100;
    float waterHeight = wateramount * heightPerPercent;
    vec4 color;
    if(waterOn == 1 && height <= waterHeight + 0.001 * heightPerPercent)
    {
        color = texture(WaterTex, tex_coord);
    }
    else
    {
        // grass turns into snow towards the highest point
        color = mix(texture(GrassTex, tex_coord), texture(SnowTex, tex_coord), clamp(height / maxHeight, 0.0, 1.0));
    }

    // diffuse light with a small ambient floor
    float diffuse = max(dot(normalize(normal), normalize(lightDir)), 0.2);
    fragColor = vec4(color.rgb * diffuse, 1.0);
}

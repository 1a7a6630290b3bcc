// Stand-in for GravityHelper, another mod: the talk prompt drawn upside down.
namespace Celeste.Mod.GravityHelper.Components;

public class UpsideDownTalkComponentUI : TalkComponent.TalkComponentUI
{
    public UpsideDownTalkComponentUI(TalkComponent handler) : base(handler)
    {
    }
}

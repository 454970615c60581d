/*
 * Base for guild sub-pages: it sets the guild controller signature and shows the chat button once
 * the page has appeared.
 */
using UnityEngine;

public abstract class GuildSubPage : PageControllerBase
{
    public override void pageSignature()
    {
        this.signature = PageSignature.GuildPageCotorller;
    }

    public override void didAppear()
    {
        base.didAppear();
        NavBar.Instance.ShowChatButton(true, true);
    }
}

/*
 * Base for script behaviours. OnInitialize stores the BehaviorWrapper in api, and the other hooks
 * do nothing unless overridden.
 */
namespace garderel.LSharpScript
{
    public abstract class ILSharpScript
    {
        public BehaviorWrapper api { get ; private set; }
        public virtual void OnInitialize(BehaviorWrapper api) { this.api = api;}
        public virtual void OnUnInitialize() { }
        public virtual void OnShow(){}
        public virtual void OnHide(){}
    }
}

using System.Threading.Tasks;

namespace ZaldaFen.HttpHandlers
{
    /// <summary>A page outside a business: the program's frame around what InnerGet and InnerPost write.</summary>
    public abstract class Template : HttpHandler
    {
        public override async Task Get()
        {
            WriteHeader();
            await InnerGet();
            Write("</body></html>");
        }

        public override async Task Post()
        {
            WriteHeader();
            await InnerPost();
            Write("</body></html>");
        }

        protected virtual Task InnerGet() => Task.CompletedTask;

        protected virtual Task InnerPost() => Task.CompletedTask;

        void WriteHeader()
        {
            Write("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>RentaVex</title></head><body>");
            using (Div(@class: "p-4"))
            using (A(new Businesses.Businesses().ToUrl()))
                Write("RentaVex");
        }
    }
}

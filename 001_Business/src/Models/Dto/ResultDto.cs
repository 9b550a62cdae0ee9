/*
 * Two result shapes: ResultDto carries separate success and error messages plus a single value and
 * a list; ResultDtoV2 has one message, empty by default, and one payload.
 */
namespace Business.Models.Dto
{
    public class ResultDto
    {
        public bool Success { get; set; }
        public string? SuccessMessage { get; set; }
        public string? ErrorMessage { get; set; }
        public object? ReturnData { get; set; }
        public ICollection<object>? ReturnDataList { get; set; }

    }

    public class ResultDtoV2
    {
        public bool Success { get; set; }
        public string? Message { get; set; } = "";
        public object? Payload { get; set; }

    }
}

// Stand-in for the Node server (README).
const [port, user, password] = process.argv.slice(2);
require('http').createServer((req, res) => {
    let body = '';
    req.on('data', chunk => body += chunk).on('end', () => {
        if (req.headers.authorization == 'Basic ' + Buffer.from(user + ':' + password).toString('base64')) {
            console.log(req.method, req.url, decodeURIComponent(body));
        } else {
            res.writeHead(401, { 'WWW-Authenticate': 'Basic' });
        }
        res.end();
    });
}).listen(port, '127.0.0.1');
